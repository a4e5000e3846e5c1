/*
 * Shows the player's profile statistics as label texts on one panel. Start caches the panel. Each
 * time the screen opens, Show rewrites every label from the profile, the runtime config and
 * GetGameProgress, then runs the base transition. Show expects Start to have run, because it uses
 * the cached panel.
 */
using System.Collections;
using System.Linq;
using Base;
using Management;

namespace UserInterface
{
	public class ProfileHelper : UserInterfaceHelper
	{
		public UILabel PlayerName;
		public UILabel GameCompleted;
		public UILabel Achievments;
		public UILabel CarsUnlocked;
		public UILabel UpgradesApplied;
		public UILabel TimeAttackWon;
		public UILabel TimeAttackTooSlow;
		public UILabel TimeAttackCrashed;
		public UILabel FreeRideWon;
		public UILabel FreeRideCrashed;
		public UILabel LostInActionWon;
		public UILabel LostInActionCrashed;
		public UILabel StarsWon;
		public UILabel StarsSpend;
		public UILabel StarsBought;
		public UILabel CoinsWon;
		public UILabel CoinsSpend;
		public UILabel CoinsBought;
		public UILabel TimeInGame;
		public UILabel SkippedLevels;
		public UILabel Flashbacks;
		public UILabel ConesHit;
		public UILabel BrokenMirrors;
		public UILabel DistanceDriven;

		private UIPanel _panel;

		private void Start()
		{
			InterfaceObject.SetActive(false);
			// Cached once here. Show dereferences it, so a Show before Start would fail.
			_panel = InterfaceObject.GetComponent<UIPanel>();
		}

		public override IEnumerator Show(bool visible)
		{
			if (visible)
			{
				// Static widgets are turned off while the labels are rewritten and back on
				// afterward, so the panel takes the new texts before it is marked static again.
				_panel.widgetsAreStatic = false;
				Refresh();
				_panel.widgetsAreStatic = true;
			}

			yield return StartCoroutine(base.Show(visible));
		}

		private void Refresh()
		{
			PlayerName.text = Managers.Profiles.Player.AccountName;

			var stat = Managers.Profiles.Player.Statistics;
			// The total distance sums the three game modes; the divisions below treat it as
			// meters.
			var dist = stat.Totals.GamesTimeAttack.DistanceDriven + stat.Totals.GamesFreeRide.DistanceDriven + stat.Totals.GamesLostInAction.DistanceDriven;

			// UnityEngine.Time.time, the seconds since startup, is added to the stored total, so
			// the current session is counted before it is saved.
			TimeInGame.text = BaseBehaviour.FormatTimeMinutes(stat.Totals.TimeInGame + UnityEngine.Time.time);
			SkippedLevels.text = stat.Totals.LevelsSkipped.ToString();
			Flashbacks.text = stat.Totals.Flashbacks.ToString();
			ConesHit.text = stat.Totals.RoadConesHit.ToString();
			BrokenMirrors.text = stat.Totals.MirrorsBreaked.ToString();
			// Dividing by 1609 gives miles and by 1000 gives kilometers, with group separators and
			// two decimals. For example, 3218 gives "2.00 MI" and "3.22 KM".
			DistanceDriven.text = string.Format("{0:#,##0.00} MI\n{1:#,##0.00} KM", dist / 1609f, dist / 1000f);

			StarsWon.text = stat.Items.StarsWon.ToString();
			StarsSpend.text = stat.Items.StarsSpend.ToString();
			StarsBought.text = stat.Items.StarsBought.ToString();

			CoinsWon.text = stat.Items.CoinsWon.ToString();
			CoinsSpend.text = stat.Items.CoinsSpend.ToString();
			CoinsBought.text = stat.Items.CoinsBought.ToString();

			var progress = GetGameProgress();
			// Two decimals, for example 42.5 shows as "42.50%".
			GameCompleted.text = string.Format("{0:0.00}%", progress.Progress);
			CarsUnlocked.text = string.Format("{0}/{1}", progress.CarsOwned, progress.CarsTotal);
			UpgradesApplied.text = string.Format("{0}/{1}", progress.UpgradesOwned, progress.UpgradesTotal);

			// The denominator counts every progress step of every configured achievement, and the
			// numerator is the number of entries in the player's achievement list.
			Achievments.text = string.Format("{0}/{1}", Managers.Profiles.Player.Achievements.Count, Managers.Runner.Config.Achievements.Sum(p => p.Progress.Length));

			TimeAttackWon.text = stat.Totals.GamesTimeAttack.Won.ToString();
			TimeAttackTooSlow.text = stat.Totals.GamesTimeAttack.TooSlow.ToString();
			TimeAttackCrashed.text = stat.Totals.GamesTimeAttack.Crashed.ToString();

			FreeRideWon.text = stat.Totals.GamesFreeRide.Won.ToString();
			FreeRideCrashed.text = stat.Totals.GamesFreeRide.Crashed.ToString();

			LostInActionWon.text = stat.Totals.GamesLostInAction.Won.ToString();
			LostInActionCrashed.text = stat.Totals.GamesLostInAction.Crashed.ToString();
		}
	}
}
