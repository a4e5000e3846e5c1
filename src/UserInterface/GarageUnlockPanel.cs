/*
 * Panel showing the required level and the coin and star price of the selected car, with an unlock
 * button that swaps this panel for the unlock window. When that window is canceled the panel
 * reappears and re-reads the costs. Its tooltip is hidden on close and, after the base show
 * finishes, shown when Car.Owned is null and the player has no unlocked cars.
 */
using System.Collections;
using UnityEngine;

namespace UserInterface
{
    public class GarageUnlockPanel : UserInterfaceHelper
    {
        public GarageUnlockWindow UnlockWindow;
        public GameObject Tooltip;
        public UILabel LevelRequired;
        public UILabel StarsCost;
        public UILabel CoinsCost;

        #region Functions

        private void Start()
        {
            this.InterfaceObject.transform.localPosition = new Vector3(190.0f, 20.0f, 0.0f);
            this.InterfaceObject.SetActive(false);
            this.Tooltip.SetActive(false);
        }

        protected override void Initialize()
        {
            // Subscribed here so a cancel in the unlock window restores this panel; Show(true)
            // also runs Refresh, so the figures are current again.
            this.UnlockWindow.Canceled += delegate { StartCoroutine(Show(true)); };
        }

        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                Refresh();
            }
            else
            {
                // Tooltip weghalen
                StartCoroutine(HideTooltip(this.Tooltip));
            }

            yield return StartCoroutine(base.Show(visible));

            // Tooltip
            if (visible && Car.Owned == null && Managers.Profiles.Player.UnlockedCars.Count == 0)
            {
                StartCoroutine(ShowTooltip(this.Tooltip, TooltipShortDelay));
            }
        }

        public void Refresh()
        {
            this.LevelRequired.text = Management.AppRunner.CarInfo.Settings.RequiredLevel.ToString();
            // The format "{0:#,##0}" adds group separators, so 12500 becomes "12,500" in a culture
            // that uses commas.
            this.CoinsCost.text = string.Format("{0:#,##0}", Management.AppRunner.CarInfo.Settings.Coins);
            this.StarsCost.text = string.Format("{0:#,##0}", Management.AppRunner.CarInfo.Settings.Stars);
        }

        private void BtnUnlockClick(GameObject button)
        {
            StartCoroutine(Show(false));
            StartCoroutine(UnlockWindow.Show(true));
        }

        #endregion Functions
    }
}
