/*
 * Runs the social login and invite panel through the AppFacebooks wrapper. Showing it refreshes
 * which panel is visible; if the wrapper is not yet initialized, the refresh waits for its
 * initialize event. When logged in, it fills the welcome and invite texts, then loads player data
 * and, after that succeeds, the avatar. The button handlers hide their button while the call is
 * pending, then restore the panel state in the callback.
 */
namespace UserInterface
{
    using UnityEngine;
    using System.Collections;
    using Plugins.Google.Analytics;
    using Management;

    public class FacebookHelper : UserInterfaceHelper 
	{
        public GameObject						LoginButton;
		public GameObject						InviteButton;
		public GameObject						LoggedInPanel;
		public UITexture						Avatar;
		public UILabel							Name;
		public UILabel							LoginReward;
		public UILabel							InviteReward;

		/// <summary>
		/// Each flag is set only after its load succeeds; while either is false, every logged-in
		/// refresh requests player data again.
		/// </summary>
		private bool							_loadedAvatar;
		private bool							_loadedName;
		#region Unity Handlers 

		/// <summary>
		/// Everything starts hidden until a refresh decides which panel fits the current login
		/// state.
		/// </summary>
		private void Start()
		{
			InterfaceObject.SetActive(false);
			LoginButton.SetActive(false);
			LoggedInPanel.SetActive(false);
		}
		#endregion

		public override IEnumerator Show(bool visible)
        {
			if(visible)
			{
				// Refresh runs before the base show coroutine so the panel contents are set first.
				Refresh();
			}
			yield return StartCoroutine(base.Show(visible));
		}

		private void Refresh()
		{
			if (!AppFacebooks.Initialized)
			{
				// The handler unsubscribes itself, so each subscription triggers one refresh.
				AppFacebooks.OnInitialize += AppFacebookOnOnInitialize;
			}
			else
			{
				RefreshPanels();
			}		
		}

		private void RefreshPanels()
		{
			if (AppFacebooks.LoggedIn)
			{		
				Name.text = string.Format(GameLocalization.Game.Facebook.Welcome, AppFacebooks.UserName);
				InviteReward.text = string.Format(GameLocalization.Game.Facebook.InviteReward, UserInterfaceHelper.Managers.Runner.Config.Settings.Facebook.InviteReward.ToString());
				if(!_loadedName || !_loadedAvatar)
				{
				AppFacebooks.GetPlayerData(successData =>
					{
						if (successData)
						{
							Name.text = string.Format(GameLocalization.Game.Facebook.Welcome, AppFacebooks.UserName);
							_loadedName = true;
							// The avatar fetch starts only after player data succeeds; if player
							// data fails, neither flag is set and the next refresh retries.
							StartCoroutine(AppFacebooks.GetAvatar(
								successAvatar =>
								{
									if (successAvatar)
									{
										_loadedAvatar = true;
										Avatar.mainTexture = AppFacebooks.Avatar;
									}
								}
							));
						}
					}
				);	
				}			
			}
			else if (LoginReward != null)
			{
				LoginReward.text = string.Format(GameLocalization.Game.Facebook.LoginReward, UserInterfaceHelper.Managers.Runner.Config.Settings.Facebook.LoginReward.ToString());
				// The login reward label is hidden once the player profile records a completed
				// login.
				LoginReward.gameObject.SetActive(!UserInterfaceHelper.Managers.Profiles.Player.FacebookLoginDone);
			}
			
            if(LoginButton != null)
            {
			    LoginButton.SetActive(!AppFacebooks.LoggedIn);
            }

			if(LoggedInPanel != null)
			{
				LoggedInPanel.SetActive(AppFacebooks.LoggedIn);
			}
		}
			
		#region FacebookEvent Handlers

		private void AppFacebookOnOnInitialize()
		{
			AppFacebooks.OnInitialize -= AppFacebookOnOnInitialize;
			RefreshPanels();
		}
		#endregion


		#region Button Event Handlers
		private void BtnFacebook()
		{	
            // The button is hidden while login is pending; RefreshPanels in the callback shows it
            // again if login did not complete.
            LoginButton.SetActive(false);
            AppFacebooks.Login(() =>
            {
                if (AppFacebooks.LoggedIn)
                {
                    AppRunner.Rate(Management.AppRunner.RatingSystemStarterType.FacebookConnect);
                }

				RefreshPanels();
			});
        }

			private void BtnFacebookInvite()
			{
				 InviteButton.SetActive(false);
				 AppFacebooks.InviteFriends((success, invitations) => {
					if(success)
					{
						AppRunner.Rate(Management.AppRunner.RatingSystemStarterType.FacebookInvite);
						// The reward scales with the invitation count: 3 invitations with an
						// InviteReward of 50 earn 150, and 0 invitations earn nothing.
						UserInterfaceHelper.Managers.Profiles.ActionEarn(invitations * UserInterfaceHelper.Managers.Runner.Config.Settings.Facebook.InviteReward, 0, 0);
						GoogleAnalytics.SendEvent("social", "facebook", "invite", invitations);
					}
					// The button comes back whether or not the invite succeeded.
					InviteButton.SetActive(true);
				 });
			}

    		private void BtnFacebookLogout()
			{
		}

		private void BtnFacebookLike()
		{
		}
		#endregion
	}
}
