/*
 * Quit-confirmation panel. It hides itself at start and fills in the welcome-back star count each
 * time it is shown. It then either quits through the app menu or returns to an earlier screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UserInterface
{
	public class QuitHelper : UserInterfaceHelper
	{
		#region Public

		public UILabel StarLabel;

		#endregion

		#region MonoBehaviour

		private void Start()
		{
			this.InterfaceObject.transform.position = new Vector3(0.0f, 600.0f, 2f);
			this.InterfaceObject.SetActive(false);
		}

		#endregion

		#region IUserInterface implementation

		public override IEnumerator Show(bool visible)
		{
			if (visible)
			{
				// The count is read from settings on every show, so changes to the economy config
				// appear the next time the panel opens.
				this.StarLabel.text = UserInterfaceHelper.Managers.Runner.Config.Settings.Economy.WelcomeBackStars.ToString();
			}

			yield return this.StartCoroutine(base.Show(visible));
		}

		#endregion

		#region Actions

		private void BtnQuitNo()
		{
			// Going back returns to the main menu once the tutorial is done, otherwise to the
			// tutorial window.
			this.ShowScene(UserInterfaceHelper.Managers.Profiles.Player.TutorialDone ? SceneType.MainMenu : SceneType.TutorialWindow);
		}

		private void BtnQuitYes()
		{
            this.StartCoroutine(UserInterfaceHelper.Managers.AppMenu.QuitGame());
        }

		#endregion
	}
}
