/*
 * Pre-level screen for valet parking: shows the paycheck and streak bonus, and offers start or
 * back to menu.
 */
using UnityEngine;

namespace UserInterface
{
	public class ValetParkingStartHelper : UserInterfaceHelper
	{
		public UILabel Reward;
		public UILabel RewardBonus;

		void Start()
		{
			InterfaceObject.SetActive( false );
			InterfaceObject.transform.localPosition = new Vector3( 0.0f, 600.0f, 0.0f ); // off the screen
		}

		public void Refresh()
		{
			Reward.text = Managers.Runner.ValetParkingPaycheck.ToString();
			// The bonus label caps the streak at 5, so a streak of 7 shows "5".
			RewardBonus.text = Managers.Runner.ValetParkingStreak < 5 ? Managers.Runner.ValetParkingStreak.ToString() : "5";
		}

		void BtnMainMenu()
		{
			Managers.Runner.InitialScene = SceneType.Garage;
			Managers.Runner.InitialScene2 = SceneType.None;
			StartCoroutine( BackToMenu() );
		}

		void BtnStart()
		{
			Managers.AppGameGui.GameGui.StartGame( Scene );
		}
	}
}
