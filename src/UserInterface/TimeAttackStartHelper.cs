/*
 * Drives the screen shown before a time-attack level starts: goals, progress, restrictions, an
 * unlimited-time power-up and start, practice, level and menu buttons. Show hides controls by
 * stage and refreshes the start button. After the base show it begins a looping tooltip cycle:
 * gears, brakes, direction, then gears again. The cycle advances every 3 seconds through
 * ShowRestrictions, which invokes the next method by name. Refresh fills the labels and
 * restriction tiles from one level's data and the player's saved result.
 */
using System;
using System.Collections;
using Base;
using Management;
using Profiles;
using Stages;
using UnityEngine;
using static UserInterface.GameLocalization;

#pragma warning disable 1591  // XML summary comment

namespace UserInterface
{
	public class TimeAttackStartHelper : UserInterfaceHelper
	{
		public GameGuiPowerUp UnlimitedTime;
		public GameObject MainMenuButton;
		public GameObject ChangeLevelsButton;
		public GameObject TutorialTips;
		public GameObject PracticeHolder;
		public UISprite TutorialTipsSprite;
		public UILabel Title;
		public UILabel Description;

		public TimeAttackTimeGoals Goals;
		public TimeAttackRestrictions Restrictions;
		public GameGuiLevelProgress LevelProgress;
		public GameGuiStartButton StartButton;

		// Show/Hide Tutorials Tips
		public bool HideTutorialTips { get; private set; }

		void Start()
		{
			InterfaceObject.SetActive( false );
			InterfaceObject.transform.localPosition = new Vector3( 0.0f, 600.0f, 0.0f ); // off the screen
			TutorialTips.SetActive( false );
		}

		public override IEnumerator Show( bool visible )
		{
			// Stopping by name only ends coroutines started by name, which is how the cycle starts
			// them; this cancels any cycle left from an earlier show.
			StopCoroutine( "ShowRestrictions" );
			Restrictions.Reset();

			// The Tutorial stage hides the power-up, menu, level and practice controls, while the
			// newbies area hides only practice.
			if ( Managers.Runner.Stage == AppRunner.StageType.Tutorial )
			{
				UnlimitedTime.Parent.SetActive( false );
				MainMenuButton.SetActive( false );
				ChangeLevelsButton.SetActive( false );
				PracticeHolder.SetActive( false );
			}
			else if ( Managers.Runner.Stage == AppRunner.StageType.NewbiesArea )
			{
				PracticeHolder.SetActive( false );
			}

			if ( visible )
			{
				// Passes true only outside the tutorial and newbies area, and only when the player
				// has no unlimited fuel-repair seconds left.
				StartButton.Refresh( Managers.Runner.Stage != AppRunner.StageType.Tutorial
									 && Managers.Runner.Stage != AppRunner.StageType.NewbiesArea
									 && !( Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0 ) );
			}

			yield return StartCoroutine( base.Show( visible ) );

			if ( visible )
			{
				// Start the tooltips
				RestrictionGears();
			}
		}

		public void Refresh( SerialLevel level, int totalLevels, ProfilePlayerLevel savedLevel, string worldBest )
		{
			Managers.AppGameGui.GameGui.ResetPowerUp( UnlimitedTime );
			LevelProgress.Refresh( savedLevel.ProgressPoints );
			// TrophyNames is indexed by progress points, so the points must lie within that array.
			Goals.Refresh( savedLevel.BestTime, TrophyNames[savedLevel.ProgressPoints], level.Time, worldBest );
			Restrictions.Refresh( level.WinningConditions, level.Finish.ParkingDirection );

			// For example "Level  3/20", with two spaces after the label.
			Title.text = string.Format( "{0}  {1}/{2}", GameLocalization.Game.Labels.GameLevel, level.Number, totalLevels );
			Description.text = GameLocalization.Game.Stages.GetLevelDescription( level.Description );

			// Tips appear only on tutorial levels after the third.
			TutorialTips.SetActive( Managers.Runner.Stage == AppRunner.StageType.Tutorial && level.Number > 3 );
		}

		protected override void Initialize()
		{
			if ( Managers.Runner.Stage == AppRunner.StageType.Tutorial )
			{
				LevelProgress.Parent.SetActive( false );
				Goals.Parent.SetActive( false );
				Description.width = 580;
				Description.MakePixelPerfect();
				HideTutorialTips = false;
			}
		}

		/// <summary>
		/// Takes the name of the next step; after 3 seconds it invokes that method, which continues
		/// the cycle.
		/// </summary>
		IEnumerator ShowRestrictions( string nextRestr )
		{
			yield return new WaitForSeconds( 3.0f );
			Invoke( nextRestr, 0.0f );
		}

		void BtnLevel()
		{
			AppAdvertisement.HideAd( AppAdvertisement.AdType.Banner );
			ShowScene( SceneType.StageLevels );
		}

		void BtnMainMenu()
		{
			Managers.Runner.InitialScene = SceneType.Garage;
			Managers.Runner.InitialScene2 = SceneType.None;
			StartCoroutine( BackToMenu() );
		}

		void BtnStart()
		{
			Managers.AppGameGui.GameManager.PracticeMode = false;
			Managers.AppGameGui.GameGui.StartGame( Scene );
		}

		void BtnPractice()
		{
			Managers.AppGameGui.GameManager.PracticeMode = true;
			Managers.AppGameGui.GameGui.StartGame( Scene );
		}

		void PowerupUnlimitedTime()
		{
			Managers.AppGameGui.GameGui.PowerUp( UnlimitedTime );
		}

		void OptionHideTutorial()
		{
			HideTutorialTips = !HideTutorialTips;
			TutorialTipsSprite.spriteName = HideTutorialTips ? Managers.AppGameGui.Options.CheckboxOn : Managers.AppGameGui.Options.CheckboxOff;
		}

		/// <summary>
		/// Each step hides all tooltips so that only one shows, cancels the pending wait and
		/// schedules the next step by name.
		/// </summary>
		void RestrictionGears()
		{
			Restrictions.Reset();
			StartCoroutine( ShowTooltip( Restrictions.Gears.TooltipParent ) );
			StopCoroutine( "ShowRestrictions" );
			StartCoroutine( "ShowRestrictions", "RestrictionBrakes" );
		}

		void RestrictionBrakes()
		{
			Restrictions.Reset();
			StartCoroutine( ShowTooltip( Restrictions.Brakes.TooltipParent ) );
			StopCoroutine( "ShowRestrictions" );
			StartCoroutine( "ShowRestrictions", "RestrictionDirection" );
		}

		void RestrictionDirection()
		{
			Restrictions.Reset();
			StartCoroutine( ShowTooltip( Restrictions.DirParking.TooltipParent ) );
			StopCoroutine( "ShowRestrictions" );
			StartCoroutine( "ShowRestrictions", "RestrictionGears" );
		}
	}


	[Serializable]
	public class TimeAttackTimeGoals
	{
		public GameObject Parent;
		public UILabel WorldBestTime;
		public UILabel BestTime;
		public UISprite BestTrophy;
		public UILabel TimeFirst;
		public UILabel TimeSecond;
		public UILabel TimeThird;

		public void Refresh( float bestTime, string trophyName, SerialTime goalTimes, string worldBest )
		{
			WorldBestTime.text = worldBest;
			// A best time of zero or less means no record and shows a placeholder.
			BestTime.text = bestTime > 0.0f ? BaseBehaviour.FormatTime( bestTime ) : "--:--.--";
			BestTrophy.spriteName = trophyName;
			TimeFirst.text = BaseBehaviour.FormatTime( goalTimes.First );
			TimeSecond.text = BaseBehaviour.FormatTime( goalTimes.Second );
			TimeThird.text = BaseBehaviour.FormatTime( goalTimes.Third );
		}
	}


	[Serializable]
	public class TimeAttackRestrictions
	{
		public string AllowedTileName;
		public string DisallowedTileName;
		public TimeAttackRestrictionsTile Gears;
		public TimeAttackRestrictionsTile Brakes;
		public TimeAttackRestrictionsTile DirParking;

		public void Reset()
		{
			Gears.TooltipParent.SetActive( false );
			Brakes.TooltipParent.SetActive( false );
			DirParking.TooltipParent.SetActive( false );
		}

		public void Refresh( SerialWinningConditions conditions, bool parkInProperDirection )
		{
			Gears.Refresh( conditions.CanShiftGears ? AllowedTileName : DisallowedTileName,
						   conditions.CanShiftGears ? Game.TimeAttack.RestrGearsAllow : Game.TimeAttack.RestrGearsDisallow );
			Brakes.Refresh( conditions.CanBrake ? AllowedTileName : DisallowedTileName,
							conditions.CanBrake ? Game.TimeAttack.RestrBrakesAllow : Game.TimeAttack.RestrBrakesDisallow );
			// Inverted compared with the others: direction shows as allowed when the level does
			// not require parking in the proper direction.
			DirParking.Refresh( !parkInProperDirection ? AllowedTileName : DisallowedTileName,
								!parkInProperDirection ? Game.TimeAttack.RestrDirAllow : Game.TimeAttack.RestrDirDisallow );
		}
	}


	[Serializable]
	public class TimeAttackRestrictionsTile
	{
		public UISprite Tile;
		public GameObject TooltipParent;
		public UILabel TooltipLabel;

		public void Refresh( string backName, string allowed )
		{
			Tile.spriteName = backName;
			TooltipLabel.text = allowed;
		}
	}
}
