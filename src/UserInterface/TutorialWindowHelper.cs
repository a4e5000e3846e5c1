/*
 * Shows the first-run tutorial window: retrieved currency first when any was recovered, otherwise
 * the newbie view, with a quit button that appears only once the window is fully shown. Changing
 * the language list writes the choice into profile options, and the OK, skip and newbie buttons
 * all end the tutorial the same way.
 */
using UnityEngine;

using UserInterface.Base;

namespace UserInterface
{
    public class TutorialWindowHelper : UserInterfaceHelper
    {
        public GameObject NewbieParent;
        public GameObject TutorialMessageParent;
        public GameObject RetrievedCurrencyParent;
        public GameObject ButtonQuit;

        public UILabel RetrievedStars;
        public UILabel RetrievedCoins;

        public UIPopupList LanguageMenu;

        // INSTANCE METHODS

        private void Start()
        {
            InterfaceObject.transform.position = new Vector3(0, 600, 2);
            InterfaceObject.SetActive(false);

            ButtonQuit.SetActive(false);
        }

        public override System.Collections.IEnumerator Show(bool visible)
        {
            if (visible)
            {
                // Stars and coins are summed so either one being positive shows the retrieved
                // view, e.g. 12345 coins display as "12,345" with the "#,##0" format.
                if (Managers.AppMenu.FirstRunCoinsRetrieved + Managers.AppMenu.FirstRunStarsRetrieved > 0)
                {
                    RetrievedStars.text = Managers.AppMenu.FirstRunStarsRetrieved.ToString("#,##0");
                    RetrievedCoins.text = Managers.AppMenu.FirstRunCoinsRetrieved.ToString("#,##0");

                    RetrievedCurrencyParent.SetActive(true);
                    TutorialMessageParent.SetActive(false);
                    NewbieParent.SetActive(false);
                }
                else
                    BtnThanks();
            }
            else
            {
                // The quit button is hidden before any transition and shown only after a visible
                // transition completes.
                ButtonQuit.SetActive(false);
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                ButtonQuit.SetActive(true);
            }
        }

        protected override void Initialize()
        {
            // Each change of the language popup stores the popup's current value as the profile
            // language.
            EventDelegate.Add(LanguageMenu.onChange, () => Managers.Profiles.Options.Language = UIPopupList.current.value);
        }

        private void BtnThanks()
        {
            RetrievedCurrencyParent.SetActive(false);
            TutorialMessageParent.SetActive(false);
            NewbieParent.SetActive(true);
        }

        private void BtnOk()
        {
            Managers.AppMenu.SkipTutorial();
        }

        private void BtnSkipTutorial()
        {
            Managers.AppMenu.SkipTutorial();
        }

        private void BtnNewbies()
        {
            Managers.AppMenu.SkipTutorial();
        }

        private void BtnQuit()
        {
            ShowScene(SceneType.Quit);
        }
    }
}
