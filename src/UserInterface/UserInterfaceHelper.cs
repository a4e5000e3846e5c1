using System.Collections.Generic;
using System.Linq;
using Base;
using Management;
using Profiles;
using UnityEngine;

namespace UserInterface
{
	/// <summary>
	/// Base class for all UI panels.
	/// </summary>
	public abstract class UserInterfaceHelper : BaseBehaviour
	{
		/// <summary>
		/// Scene types.
		/// </summary>
		public enum SceneType : int
		{
			None = 0,
			Quit = 1,
			LevelUp = 2,

			WelcomeBack = 3,
			TutorialWindow = 4,
			RateWindow = 5,
			FacebookPermissionWindow = 6,

			MainMenu = 10,
			MainMenuValetParking = 15,
			Help = 20,
			Information = 25,
			Profile = 30,
			Achievments = 40,
			Settings = 50,

			Store = 60,
			StoreFreeOffers = 61,
			StoreStars = 62,
			StoreCoins = 63,

			Garage = 70,
			CarPicker = 80,
			CarUpgrades = 90,

			CarCustomization = 100,
			CarCustomizationRepaint = 101,
			CarCustomizationRims = 102,
			CarCustomizationPlates = 103,

			CarMechanic = 110,

			GameModePicker = 119,
			StagePicker = 120,
			StageLevels = 130,

			GameControls = 200,
			GamePause = 201,
			GameWindowStartTimeAttack = 210,
			GameWindowStartFreeRide = 220,
			GameWindowStartLostInAction = 230,
			GameWindowStartValetParking = 240,
			GameWindowFinish = 250,
			GameTutorial = 260,
			GameFlashback = 270
		}

		/// <summary>
		/// Root scene for this game panel.
		/// </summary>
		public SceneType Scene;

		/// <summary>
		/// Main game object reference for this game panel.
		/// </summary>
		public GameObject InterfaceObject;

		/// <summary>
		/// Time delay for showing/hiding short tooltips.
		/// </summary>
		public static float TooltipShortDelay = 0.5f;

		/// <summary>
		/// Time delay for showing long tooltips.
		/// </summary>
		public static float TooltipLongDelay = 5f;

		/// <summary>
		/// Sprite name for four states off check box.
		/// </summary>
		public static string CheckboxOffSpriteName;

		/// <summary>
		/// Sprite name for four states on check box.
		/// </summary>
		public static string CheckboxOnSpriteName;

		/// <summary>
		/// Game play managers.
		/// </summary>
		public static MainMenuManagers Managers;

		/// <summary>
		/// Main interface root.
		/// </summary>
		public static UIRoot NguiRoot;

		/// <summary>
		/// Sound for button clicks.
		/// </summary>
		public static AudioClip SoundClick;

		/// <summary>
		/// Sound for final error.
		/// </summary>
		public static AudioClip SoundError;

		/// <summary>
		/// Sound for back.
		/// </summary>
		public static AudioClip SoundBack;

		/// <summary>
		/// Trophy names.
		/// </summary>
		public static string[] TrophyNames { get; set; }

		/// <summary>
		/// Pixel perfect width of the screen.
		/// </summary>
		public static int PixelPerfectWidth;

		/// <summary>
		/// Gets screen width with scale.
		/// </summary>
		public static int ScreenFixedWidth
		{
			get
			{
				// Rounds toward zero. For example, a width of 480 with a scale of 1.5 gives 720.
				return (int) (PixelPerfectWidth * WidthScale);
			}
		}

		/// <summary>
		/// Gets height scale.
		/// </summary>
		/// <value>The height scale.</value>
		public static float HeightScale
		{
			get
			{
				// Falls back to 1 while no root is assigned, so callers get an unscaled value
				// instead of a null dereference.
				return NguiRoot != null ? 1f / NguiRoot.pixelSizeAdjustment : 1f;
			}
		}

		/// <summary>
		/// Gets width scale.
		/// </summary>
		/// <value>The width scale.</value>
		public static float WidthScale
		{
			get
			{
				// This reads NguiRoot and divides by PixelPerfectWidth, so both must be set before
				// the first read.
				float scale = Screen.width * NguiRoot.pixelSizeAdjustment / PixelPerfectWidth;

				// Values within 0.001 of 1 snap to exactly 1, so rounding noise from the
				// adjustment does not produce a near-one scale.
				if ( scale >= 0.999 && scale <= 1.001 )
				{
					scale = 1;
				}

				return scale;
			}
		}

		/// <summary>
		/// Shortcut for running game.
		/// </summary>
		public System.Collections.IEnumerator RunGame()
		{
			// close the menu and then run the runner
			yield return StartCoroutine( Managers.AppMenu.SwitchScenes( SceneType.None ) );
			// The menu is closed before the toolbar hides, and the toolbar is disabled before the
			// runner starts, so no menu input reaches the running game.
			yield return StartCoroutine( Managers.AppMenu.Toolbar.Show( false ) );
			Managers.AppMenu.Toolbar.DisableToolbar();
			Managers.Runner.Run();
		}

		/// <summary>
		/// Shortcut for returning to main menu.
		/// </summary>
		protected System.Collections.IEnumerator BackToMenu()
		{
			// reset ads
			AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);

			// The loading window stays up while the save runs and the scenes close.
			Managers.AppGameGui.LoadingWindow.Show( GameLocalization.Game.Labels.BackToMenu );

			// save progress
			Managers.Profiles.Save(true);

			// close the GUI
			yield return StartCoroutine( Managers.AppGameGui.SwitchScenes( Scene, SceneType.None ) );
			// The GUI closes first, then the toolbar, and the runner leaves the game only after
			// both tweens have finished.
			yield return StartCoroutine( Managers.AppGameGui.Toolbar.Show( false ) );
			Managers.AppGameGui.Toolbar.DisableToolbar();
			Managers.Runner.BackToMenu();
		}

		/// <summary>
		/// Shortcut for showing next scene.
		/// </summary>
		/// <returns>The scene.</returns>
		/// <param name="switchTo">Switch to.</param>
		protected System.Collections.IEnumerator ShowScene( SceneType switchTo, string gameManagerMethod )
		{
			// Polls once per frame so that a new switch never overlaps one already in progress.
			while ( Managers.AppGameGui.SwitchingScenes )
			{
				yield return null;
			}

			yield return StartCoroutine( Managers.AppGameGui.SwitchScenes( Scene, switchTo ) );

			// The game manager method is called by name, 0.2 seconds after the switch has
			// finished, so the name must match a method on that manager.
			Managers.AppGameGui.GameManager.Invoke( gameManagerMethod, 0.2f );
		}

		/// <summary>
		/// Shortcut for showing next scene.
		/// </summary>
		/// <returns>The scene.</returns>
		/// <param name="switchFrom">Current scene.</param>
		/// <param name="switchTo">Switch to.</param>
		protected System.Collections.IEnumerator ShowScene( SceneType switchFrom, SceneType switchTo, string gameManagerMethod )
		{
			while ( Managers.AppGameGui.SwitchingScenes )
			{
				yield return null;
			}

			yield return StartCoroutine( Managers.AppGameGui.SwitchScenes( switchFrom, switchTo ) );

			Managers.AppGameGui.GameManager.Invoke( gameManagerMethod, 0.2f );
		}

		/// <summary>
		/// Shortcut for showing next scene.
		/// </summary>
		/// <param name="switchTo">Switch to.</param>
		protected void ShowScene( SceneType switchTo )
		{
			// The menu manager wins when both exist, and nothing happens when neither is present.
			if( Managers.AppMenu != null )
			{
				StartCoroutine( Managers.AppMenu.SwitchScenes(Scene, switchTo) );
			}
			// new game UI scene
			else if( Managers.AppGameGui != null )
			{
				StartCoroutine( Managers.AppGameGui.SwitchScenes(Scene, switchTo) );
			}
		}

		/// <summary>
		/// Shortcut for showing next scene.
		/// </summary>
		/// <param name="switchFrom">Current scene.</param>
		/// <param name="switchTo">Switch to.</param>
		protected void ShowScene( SceneType switchFrom, SceneType switchTo )
		{
			// Same precedence as the overload above; here the caller names the scene being left
			// instead of using this panel's Scene.
			if( Managers.AppMenu != null )
			{
				StartCoroutine( Managers.AppMenu.SwitchScenes(switchFrom, switchTo) );
			}
			// new app GUI scene
			else if( Managers.AppGameGui != null )
			{
				StartCoroutine( Managers.AppGameGui.SwitchScenes(switchFrom, switchTo) );
			}
		}

		/// <summary>
		/// Shortcuts for showing next scene.
		/// </summary>
		/// <param name="switchTo">Switch to.</param>
		protected void ShowStore( SceneType switchTo )
		{
			// Uses the single-argument switch, so the panel's own Scene is not passed as the scene
			// being left.
			if ( Managers.AppMenu != null )
			{
				StartCoroutine( Managers.AppMenu.SwitchScenes( switchTo ) );
			}
			// new game UI scene
			else if( Managers.AppGameGui != null)
			{
				StartCoroutine( Managers.AppGameGui.SwitchScenes( switchTo ) );
			}
		}

		/// <summary>
		/// Shortcut for showing last scene.
		/// </summary>
		protected void ShowLastScene()
		{
			if ( Managers.AppMenu != null )
			{
				StartCoroutine( Managers.AppMenu.SwitchToLastScene() );
			}
			// new app GUI scene
			else if( Managers.AppGameGui != null )
			{
				StartCoroutine( Managers.AppGameGui.SwitchToLastScene() );
			}
		}

		/// <summary>
		/// Shows the loading window.
		/// </summary>
		protected void ShowLoadingWindow( string message )
		{
			// Only the menu manager is used, so this is valid only in the menu scene.
			Managers.AppMenu.LoadingWindow.Show( message );
		}

		/// <summary>
		/// Hides the loading window.
		/// </summary>
		protected void HideLoadingWindow()
		{
			Managers.AppMenu.LoadingWindow.Hide();
		}

		/// <summary>
		/// Helper method for showing tooltip and set it to be active.
		/// </summary>
		/// <param name="tooltip">Tooltip game object reference.</param>
		protected System.Collections.IEnumerator ShowTooltip( GameObject tooltip, float delay = 0f )
		{
			// The wait runs before activation, so a tooltip stays hidden for the whole delay.
			yield return new WaitForSeconds( delay );

			// Shrinks the tooltip before activating it, so its first visible frame is not drawn at
			// full size.
			tooltip.transform.localScale = Vector3.one * 0.01f;
			tooltip.gameObject.SetActive( true );

			TweenScale tw = TweenScale.Begin( tooltip, 0.5f, Vector3.one );
			tw.method = UITweener.Method.BounceIn;
			tw.Play( true );
		}

		/// <summary>
		/// Helper method for hiding tooltip and set it as not active.
		/// </summary>
		/// <param name="tooltip">Tooltip.</param>
		protected System.Collections.IEnumerator HideTooltip( GameObject tooltip )
		{
			// Shrinks to 0.01 rather than 0, which matches the starting scale used by ShowTooltip.
			TweenScale tw = TweenScale.Begin( tooltip, 0.3f, Vector3.one * 0.01f );
			tw.method = UITweener.Method.EaseIn;
			tw.Play( true );

			// The 0.4 second wait outlasts the 0.3 second tween, so deactivation happens only
			// after the shrink is done.
			yield return new WaitForSeconds( 0.4f );

			tooltip.SetActive( false );
		}

		/// <summary>
		/// Shows message window.
		/// </summary>
		/// <returns>The message window.</returns>
		protected System.Collections.IEnumerator ShowMessageWindow()
		{
			// The message window opens only after the short tooltip delay, then pops with no
			// further delay.
			yield return new WaitForSeconds( TooltipShortDelay );

			// menu scene
			if ( Managers.AppMenu != null )
			{
				StartCoroutine( ShowTooltip( Managers.AppMenu.MessageWindow.Panel, 0.0f ) );
			}
			// game scene
			else if ( Managers.AppGameGui != null )
			{
				StartCoroutine( ShowTooltip( Managers.AppGameGui.MessageWindow.Panel, 0.0f ) );
			}
		}

		/// <summary>
		/// Shortcut for getting current player in game progress, if such is present in runner prefs.
		/// </summary>
		/// <returns></returns>
		public static GameProgress GetGameProgress()
		{
			// Counts, weights and totals here are all floats, so the ratios below are fractional
			// and not integer divisions.
			GameProgress p = new GameProgress()
			{
				CarsOwned = Managers.Profiles.Player.UnlockedCars.Count,
				CarsTotal = Managers.Runner.Config.Settings.Cars.Count( c => c.Unlockable && !c.ComingSoon ),

				UpgradesOwned = Managers.Profiles.Player.UnlockedCars.Sum( c => c.UpgradeLevel ),
			};

			// NOTE: used static fallback upgrades multiplier
			p.UpgradesTotal = p.CarsTotal * ProfilePlayerCar.MaxCarUpgrades;

			// some sanity check for zero values
			float carsProgress = p.CarsTotal > 0 ? p.CarsOwned / p.CarsTotal : 0;
			// Ratios guarded against a zero total fall back to 0, so a config with no unlockable
			// cars gives 0 progress instead of NaN.
			float upgradesProgress = p.UpgradesTotal > 0 ? p.UpgradesOwned / p.UpgradesTotal : 0;

			// The maximum level points are assumed to be the same per-car maximum for every
			// counted car.
			float maxLevelPoints = AppRunner.TotalProgressPoints * p.CarsTotal;
			float levelPoints = Managers.Profiles.Player.Levels.Sum( l => l.ProgressPoints );
			float levelsProgress = maxLevelPoints > 0 ? levelPoints / maxLevelPoints : 0;

			// The weights 60, 20 and 20 sum to 100, so the result is a percentage. For example,
			// levels 0.5, cars 2/4 and upgrades 18/72 give 30 + 10 + 5 = 45.
			p.Progress = levelsProgress * 60 + carsProgress * 20 + upgradesProgress * 20;

			return p;
		}

		/// <summary>
		/// Gets progress of specific car.
		/// </summary>
		/// <param name="car">Car.</param>
		protected float GetCarProgress( byte car )
		{
			// Sums over every unlocked entry of this type, so duplicate entries would add up.
			float upgradesOwned = Managers.Profiles.Player.UnlockedCars.Where( c => c.Type == car ).Sum( c => c.UpgradeLevel );
			float levelPoints = Managers.Profiles.Player.Levels.Where( l => l.Car == car ).Sum( l => l.ProgressPoints );
			// Uses the same per-car cap of 18 as GetGameProgress but has no guard, so a sum above
			// 18 pushes the result past 100.
			float upgradesProgress = upgradesOwned / ProfilePlayerCar.MaxCarUpgrades;
			float levelsProgress = AppRunner.TotalProgressPoints > 0 ? levelPoints / AppRunner.TotalProgressPoints : 0;

			// The weights 80 and 20 sum to 100. For example, 9 upgrades and half the level points
			// give 40 + 10 = 50.
			return levelsProgress * 80 + upgradesProgress * 20;
		}

		/// <returns><c>true</c> if this instance is visible; otherwise, <c>false</c>.</returns>
		public bool IsVisible { get; protected set; }

		/// <summary>
		/// Gets the car currently selected from the garage.
		/// </summary>
		/// <value>The car.</value>
		protected Car Car
		{
			get
			{
				// Reads the runner's static car info, so it reflects the garage choice shared by
				// all panels.
				return AppRunner.CarInfo;
			}
		}

		/// <summary>
		/// Gets the type of a car in the context of the class using it.
		/// </summary>
		/// <value>The type of the car.</value>
		protected byte CarType
		{
			get
			{
				return AppRunner.CarInfo.Type;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is car type selected.
		/// </summary>
		/// <value><c>true</c> if this instance is car type selected; otherwise, <c>false</c>.</value>
		protected bool IsCarTypeSelected
		{
			get
			{
				// Any type other than 100 counts as selected.
				return AppRunner.CarInfo.Type != 100;
			}
		}

		/// <summary>
		/// Reference for a tween that was added to panel.
		/// </summary>
		protected UITweener ShowTween;

		/// <summary>
		/// If panel was initialized once.
		/// </summary>
		protected bool IsInitialized;

		/// <summary>
		/// Initializes the panel.
		/// </summary>
		protected virtual void Initialize()
		{
		}

		/// <summary>
		/// Shows the panel.
		/// </summary>
		/// <param name="visible">If set to <c>true</c> visible.</param>
		public virtual System.Collections.IEnumerator Show( bool visible )
		{
			// The tween lookup and Initialize run once, on the first Show call, whether that call
			// shows or hides the panel.
			if( !IsInitialized )
			{
				ShowTween = InterfaceObject != null ? InterfaceObject.GetComponent<UITweener>() : null;

				Initialize();

				IsInitialized = true;
			}

			// The panel is activated before the tween plays, so the show animation is visible from
			// its first frame.
			if( visible )
			{
				if( InterfaceObject != null )
				{
					InterfaceObject.SetActive( true );
				}

				IsVisible = true;
			}

			if( ShowTween != null )
			{
				ShowTween.method = visible ? UITweener.Method.EaseOut : UITweener.Method.EaseIn;
				ShowTween.Play( visible );

				// Waits for the full tween duration so callers that yield on Show resume only
				// after the animation has finished.
				yield return new WaitForSeconds( ShowTween.duration );
			}

			// the frame when other windows are hiding
			yield return null;

			// Deactivation happens only after the tween and one extra frame, so the hide animation
			// is not cut off.
			if( !visible )
			{
				if( InterfaceObject != null )
				{
					InterfaceObject.SetActive( false );
				}

				IsVisible = false;
			}
		}
	}
}
