/*
 * Tutorial overlay that hides itself on a tap and tells the game manager to start the tutorial.
 */
using Management;

namespace UserInterface
{
	public class TutorialHelper : UserInterfaceHelper
	{
		[UnityEngine.HideInInspector]
		public bool ShouldBeVisible { get; set; }

		void Awake()
		{
			InterfaceObject.SetActive( false );
		}

		void BtnTapToContinue()
		{
			ShouldBeVisible = false;
			InterfaceObject.SetActive( false );
			Managers.AppGameGui.GameManager.WinStart_TutorialStart();
		}
	}
}
