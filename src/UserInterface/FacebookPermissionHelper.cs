using System.Collections;
using Management;
using UnityEngine;

namespace UserInterface
{
	/// <summary>
	/// Class for communicating state of Facebook story permissions.
	/// </summary>
	public class FacebookPermissionHelper : UserInterfaceHelper
	{
		/// <summary>
		/// Callback executed after pressing yes button.
		/// </summary>
		private AppFacebooks.FacebookPermission _delegate;

		/// <summary>
		/// Scene that was active before the window was shown.
		/// </summary>
		private SceneType _prevStage;

		/// <summary>
		/// Runtime state only, kept out of the inspector.
		/// </summary>
		[HideInInspector]
		public bool WindowIsVisible { get; set; }

		/// <summary>
		/// The window is parked off screen and inactive until ShowQuestion shows it through
		/// Show(true).
		/// </summary>
		void Start() 
		{
			// move it out of screen and deactivate it
			InterfaceObject.transform.position = new Vector3( 0, 600, 0 );
			InterfaceObject.SetActive( false );
		}

		/// <summary>
		/// Allows to show question window and set callback to be executed if yes button pressed.
		/// </summary>
		/// <param name="callback">Callback method that is executed after pressing yes button.</param>
		public void ShowQuestion( AppFacebooks.FacebookPermission callback )
		{
			// Set at once, before the hiding coroutine has run, so it reports the request rather
			// than the finished animation.
			WindowIsVisible = true;

			// callback nex method
			_delegate = callback;

			// main menu scene
			if( Managers.AppMenu != null )
			{
				// The menu manager takes precedence; if neither manager exists, no window is
				// shown and the flag is cleared again.
				StartCoroutine( HideAppMenu() );
			}
			// new game main scene
			else if( Managers.AppGameGui != null )
			{
				StartCoroutine( HideAppGameMenu() );
			}
			else
			{
				WindowIsVisible = false;
			}
		}

		/// <summary>
		/// Hides the dialog.
		/// </summary>
		public void HideQuestion()
		{
			// The flag clears immediately, while the restoring coroutine still runs.
			if( Managers.AppMenu != null )
			{
				StartCoroutine( ShowAppMenu() );
			}
			else if( Managers.AppGameGui != null )
			{
				StartCoroutine( ShowAppGameMenu() );
			}

			// The visibility flag is cleared here without waiting for the restore to finish.
			WindowIsVisible = false;
		}

		/// <summary>
		/// Helper method for hiding GUI modules.
		/// </summary>
		/// <returns>The new app menu.</returns>
		private IEnumerator HideAppMenu()
		{
			// The manager is captured once, so the loop and switch below all act on the same
			// instance.
			AppMenu a = Managers.AppMenu;

			// wait until scenes are switching
			while ( a.SwitchingScenes )
			{
				// Polls every 0.1 seconds until the switch ends, so the scene recorded next is the
				// final one and not a half-switched one.
				yield return new WaitForSeconds( 0.1f );
			}

			// save current scene
			_prevStage = a.ActiveScene;

			// hide active scene
			switch ( a.ActiveScene )
			{
			// When LevelUp is active, nothing is hidden and this window does not open, so the
			// flag is cleared again. _prevStage is still LevelUp, so the restore does nothing either.
			case SceneType.LevelUp:
				WindowIsVisible = false;
				yield break;

			// The valet panel and the Facebook panel are hidden before the main menu. ShowAppMenu
			// restores them in reverse order.
			case SceneType.MainMenu:

				a.ValetParking.PanelShow( false );
				yield return StartCoroutine( a.Facebook.Show( false ) );
				yield return StartCoroutine( a.MainMenu.Show( false ) );
				break;

			case SceneType.Store:
				
				yield return StartCoroutine( a.Store.Show( false ) );
				break;

			case SceneType.StoreFreeOffers:
				
				yield return StartCoroutine( a.StoreFreeOffers.Show( false ) );
				break;

			case SceneType.StoreStars:
				
				yield return StartCoroutine( a.StoreStars.Show( false ) );
				break;

			case SceneType.StoreCoins:
				
				yield return StartCoroutine( a.StoreCoins.Show( false ) );
				break;

			case SceneType.Garage:
				
				yield return StartCoroutine( a.GarageMenu.Show( false ) );
				break;

			case SceneType.CarCustomization:
				
				yield return StartCoroutine( a.Customization.Show( false ) );
				break;

			case SceneType.CarCustomizationRepaint:
				
				yield return StartCoroutine( a.CustomizationRepaint.Show( false ) );
				break;

			case SceneType.CarCustomizationRims:
				
				yield return StartCoroutine( a.CustomizationRims.Show( false ) );
				break;

			case SceneType.CarCustomizationPlates:
				
				yield return StartCoroutine( a.CustomizationPlates.Show( false ) );
				break;
			}

			// hide popups
			if( a.Rating.IsVisible )
			{
				// A visible rating popup is closed as well; it is not reopened on restore.
				yield return StartCoroutine( a.Rating.Show( false ) );
			}

			// show current helper
			yield return StartCoroutine( Show( true ) );
		}

		/// <summary>
		/// Helper method for showing GUI modules.
		/// </summary>
		/// <returns>The new app menu.</returns>
		private IEnumerator ShowAppMenu()
		{
			// hide current helper
			yield return StartCoroutine( Show( false ) );

			AppMenu a = Managers.AppMenu;

			// show last scene
			switch( _prevStage )
			{
			// Matches the early exit when hiding: nothing was hidden, so nothing is shown again.
			case SceneType.LevelUp:
				yield break;

			case SceneType.MainMenu:
				
				// The main menu shows first, then the valet panel, then the Facebook panel, which
				// reverses the hide order.
				yield return StartCoroutine( a.MainMenu.Show( true ) );
				a.ValetParking.PanelShow( true );
				yield return StartCoroutine( a.Facebook.Show( true ) );
				break;

			case SceneType.Store:
				
				yield return StartCoroutine( a.Store.Show( true ) );
				break;

			case SceneType.StoreFreeOffers:
				
				yield return StartCoroutine( a.StoreFreeOffers.Show( true ) );
				break;

			case SceneType.StoreStars:
				
				yield return StartCoroutine( a.StoreStars.Show( true ) );
				break;

			case SceneType.StoreCoins:
				
				yield return StartCoroutine( a.StoreCoins.Show( true ) );
				break;

			case SceneType.Garage:
				
				yield return StartCoroutine( a.GarageMenu.Show( true ) );
				break;

			case SceneType.CarCustomization:
				
				yield return StartCoroutine( a.Customization.Show( true ) );
				break;

			case SceneType.CarCustomizationRepaint:
				
				yield return StartCoroutine( a.CustomizationRepaint.Show( true ) );
				break;

			case SceneType.CarCustomizationRims:
				
				yield return StartCoroutine( a.CustomizationRims.Show( true ) );
				break;

			case SceneType.CarCustomizationPlates:
				
				yield return StartCoroutine( a.CustomizationPlates.Show( true ) );
				break;
			}
		}

		/// <summary>
		/// Helper method for hiding GUI modules.
		/// </summary>
		/// <returns>The new app menu.</returns>
		private IEnumerator HideAppGameMenu()
		{
			// Same flow as HideAppMenu, but over the in-game panels; the main menu case has no
			// counterpart here.
			AppGameGui a = Managers.AppGameGui;

			// wait until scenes are switching
			while ( a.SwitchingScenes )
			{
				// Waits for any running scene switch to finish before recording the active scene.
				yield return new WaitForSeconds( 0.1f );
			}

			// save current scene
			_prevStage = a.ActiveScene;

			// hide active scene
			switch ( a.ActiveScene )
			{
			case SceneType.LevelUp:
				WindowIsVisible = false;
				yield break;

			case SceneType.Store:
				
				yield return StartCoroutine( a.Store.Show( false ) );
				break;

			case SceneType.StoreFreeOffers:
				
				yield return StartCoroutine( a.StoreFreeOffers.Show( false ) );
				break;

			case SceneType.StoreStars:
				
				yield return StartCoroutine( a.StoreStars.Show( false ) );
				break;

			case SceneType.StoreCoins:
				
				yield return StartCoroutine( a.StoreCoins.Show( false ) );
				break;

			case SceneType.GameControls:
				
				yield return StartCoroutine( a.Controls.Show( false ) );
				break;

			case SceneType.GameWindowStartTimeAttack:
				
				yield return StartCoroutine( a.GameGui.WindowStartTa.Show( false ) );
				break;

			case SceneType.GameWindowStartFreeRide:
				
				yield return StartCoroutine( a.GameGui.WindowStartFr.Show( false ) );
				break;

			case SceneType.GameWindowStartLostInAction:
				
				yield return StartCoroutine( a.GameGui.WindowStartLia.Show( false ) );
				break;

			case SceneType.GameWindowStartValetParking:
				
				yield return StartCoroutine( a.GameGui.WindowStartVp.Show( false ) );
				break;

			case SceneType.GameWindowFinish:
				
				yield return StartCoroutine( a.GameGui.WindowFinish.Show( false ) );
				break;

			case SceneType.GamePause:
				
				yield return StartCoroutine( a.Pause.Show( false ) );
				break;

			case SceneType.GameTutorial:
				
				yield return StartCoroutine( a.Tutorial.Show( false ) );
				break;

			case SceneType.GameFlashback:
				
				yield return StartCoroutine( a.Flashback.Show( false ) );
				break;
			}

			// hide popups
			if( a.Rating.IsVisible )
			{
				// The rating popup is hidden here and is not restored later.
				yield return StartCoroutine( a.Rating.Show( false ) );
			}

			// show current helper
			yield return StartCoroutine( Show( true ) );
		}

		/// <summary>
		/// Helper method for showing GUI modules.
		/// </summary>
		/// <returns>The new app menu.</returns>
		private IEnumerator ShowAppGameMenu()
		{
			// hide current helper
			yield return StartCoroutine( Show( false ) );

			AppGameGui a = Managers.AppGameGui;

			// show last scene
			switch( _prevStage )
			{
			// Mirrors the early exit in HideAppGameMenu.
			case SceneType.LevelUp:
				yield break;

			case SceneType.Store:
				
				yield return StartCoroutine( a.Store.Show( true ) );
				break;

			case SceneType.StoreFreeOffers:
				
				yield return StartCoroutine( a.StoreFreeOffers.Show( true ) );
				break;

			case SceneType.StoreStars:
				
				yield return StartCoroutine( a.StoreStars.Show( true ) );
				break;

			case SceneType.StoreCoins:
				
				yield return StartCoroutine( a.StoreCoins.Show( true ) );
				break;

			case SceneType.GameControls:
				
				yield return StartCoroutine( a.Controls.Show( true ) );
				break;

			case SceneType.GameWindowStartTimeAttack:
				
				yield return StartCoroutine( a.GameGui.WindowStartTa.Show( true ) );
				break;

			case SceneType.GameWindowStartFreeRide:
				
				yield return StartCoroutine( a.GameGui.WindowStartFr.Show( true ) );
				break;

			case SceneType.GameWindowStartLostInAction:
				
				yield return StartCoroutine( a.GameGui.WindowStartLia.Show( true ) );
				break;

			case SceneType.GameWindowStartValetParking:
				
				yield return StartCoroutine( a.GameGui.WindowStartVp.Show( true ) );
				break;

			case SceneType.GameWindowFinish:
				
				yield return StartCoroutine( a.GameGui.WindowFinish.Show( true ) );
				break;

			case SceneType.GamePause:
				
				yield return StartCoroutine( a.Pause.Show( true ) );
				break;

			case SceneType.GameTutorial:
				
				yield return StartCoroutine( a.Tutorial.Show( true ) );
				break;

			case SceneType.GameFlashback:
				
				yield return StartCoroutine( a.Flashback.Show( true ) );
				break;
			}
		}
		
		/// <summary>
		/// Callback method for No button.
		/// </summary>
		private void BtnPermissionNo()
		{
			// save state
			AppFacebooks.StoryState = -1;
			// A refusal stores -1 in the story state and saves right away, so the choice survives
			// a restart. The callback is never run.
			Managers.Profiles.Save(true);

			// hide this window
			HideQuestion();
		}

		/// <summary>
		/// Callback method for Yes button.
		/// </summary>
		private void BtnPermissionYes()
		{
			// hide the window
			HideQuestion();

			// excute next method
			if( _delegate != null )
			{
				// Runs right after the restore has started, without waiting for the previous scene
				// to reappear.
				_delegate();
			}
		}
	}
}
