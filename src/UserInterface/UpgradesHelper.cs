/*
 * Runs the garage upgrade screen. Six bottom buttons each pick one stat: the click highlights the
 * button's background sprite and sets UpgradesPanel.UpgradeType, which makes the panel refresh its
 * price and preview. Show toggles the statistics panel alongside this one. On hide it also closes
 * the panel, its confirm window, the message window and the description. On show it refreshes the
 * level labels, then after the base show selects speed and enables camera dragging. A purchase
 * raised through the panel's Bought event redraws the labels and the stat bars.
 */
using Management;
using UnityEngine;

namespace UserInterface {
    public class UpgradesHelper : UserInterfaceHelper {
        public StatisticsHelper Statistics;
        public UpgradesPanel UpgradePanel;
        public Dragging.DragDetector CameraDragDetector;

        public GameObject BtnBottom1;
        public GameObject BtnBottom2;
        public GameObject BtnBottom3;
        public GameObject BtnBottom4;
        public GameObject BtnBottom5;
        public GameObject BtnBottom6;

        public string BackDefault;
        public string BackSelected;

        private int _currentStageNr;
        /// <summary>
        /// Background sprite of the highlighted button; it is null until the first selection.
        /// </summary>
        private UISprite _currentBottomButton;
        private UIImageButton _currentStageButton;
        
        #region Interface

        private void Start()
        {
            InterfaceObject.SetActive(false);
            InterfaceObject.transform.localPosition = new Vector3(0, -200, 0);
        }

        protected override void Initialize()
        {
            // Bought is raised by the panel after a purchase is applied, so the level labels and
            // bars pick up the new level.
            UpgradePanel.Bought += () =>
            {
                Refresh();
                Statistics.Refresh();
            };
        }

        #endregion

        #region Action
        
        public override System.Collections.IEnumerator Show(bool visible)
        {
            // Camera dragging stays off while switching, and is turned back on only after a
            // completed show.
            CameraDragDetector.enabled = false;

            // Started without waiting, so the statistics panel changes alongside this one.
            StartCoroutine(Statistics.Show(visible));
            if (!visible)
            {
                StartCoroutine(UpgradePanel.Show(false));
                StartCoroutine(UpgradePanel.UpgradeWindow.Show(false));
                UpgradePanel.StopCoroutine("ShowMessageWindow");
                Managers.AppMenu.MessageWindow.Hide();
                UpgradePanel.Description.SetActive(false);
            }
            else Refresh();
            yield return StartCoroutine(base.Show(visible));
            if (visible)
            {
                // Every opening selects the speed upgrade, which resets both the highlight and the
                // panel's stat.
                BtnBottom1Click(BtnBottom1);
                CameraDragDetector.enabled = true;
            }
            yield break;
        }

        #endregion

        #region Events

        private void SelectUpgrade(GameObject button, AppRunner.UpgradeType type)
        {
            if (_currentBottomButton != null)
            {
                _currentBottomButton.spriteName = BackDefault;
            }
            // Each button must have a child named "Background" holding a UISprite, or this lookup
            // fails.
            _currentBottomButton = button.transform.FindChild("Background").GetComponentInChildren<UISprite>();
            _currentBottomButton.spriteName = BackSelected;
            UpgradePanel.UpgradeType = type;
            Refresh();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads Car.Owned, so this needs an owned car. Button order matches the click handlers: 1
        /// speed, 2 acceleration, 3 brakes, 4 turning, 5 fuel, 6 damage.
        /// </summary>
        private void Refresh()
        {
            UpdateButtonLevel(BtnBottom1, Car.Owned.UpgradeSpeed);
            UpdateButtonLevel(BtnBottom2, Car.Owned.UpgradeAcceleration);
            UpdateButtonLevel(BtnBottom3, Car.Owned.UpgradeBraking);
            UpdateButtonLevel(BtnBottom4, Car.Owned.UpgradeTurning);
            UpdateButtonLevel(BtnBottom5, Car.Owned.UpgradeFuel);
            UpdateButtonLevel(BtnBottom6, Car.Owned.UpgradeDamage);
        }

        private void UpdateButtonLevel(GameObject button, int level)
        {
            var lLevel = button.transform.FindChild("Level").GetComponent<UILabel>();
            // The "/3" matches the cap of 3 that UpgradesPanel enforces on each stat.
            lLevel.text = string.Format("{0}/3", level);
        }

        #endregion

        #region UI events

        private void BtnBottom1Click(GameObject button) { SelectUpgrade(button, AppRunner.UpgradeType.Speed); }
        private void BtnBottom2Click(GameObject button) { SelectUpgrade(button, AppRunner.UpgradeType.Acceleration); }
        private void BtnBottom3Click(GameObject button) { SelectUpgrade(button, AppRunner.UpgradeType.Brakes); }
        private void BtnBottom4Click(GameObject button) { SelectUpgrade(button, AppRunner.UpgradeType.Turning); }
        private void BtnBottom5Click(GameObject button) { SelectUpgrade(button, AppRunner.UpgradeType.FuelPoints); }
        private void BtnBottom6Click(GameObject button) { SelectUpgrade(button, AppRunner.UpgradeType.DamagePoints); }

        #endregion

    }
}
