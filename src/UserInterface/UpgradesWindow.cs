/*
 * Confirmation window for one upgrade step. Refresh fills in the cost, title and name, picks the
 * star or coin icon, and chooses which of two messages to show; showing and hiding come from the
 * base helper.
 */
using UnityEngine;

namespace UserInterface {

    public class UpgradesWindow : UserInterfaceHelper {

        public GameObject Message1;
        public GameObject Message2;
        public UILabel UpgradeTitle;
        public UILabel UpgradeName;
        public UILabel UpgradeCost;
        public GameObject StarIcon;
        public GameObject CoinIcon;

        #region Interface

        private void Start()
        {
            InterfaceObject.SetActive(false);
        }
        #endregion

        #region Action

        public void Refresh(int cost, bool costCoins, int level, string upgradeName, bool canAfford)
        {
            // An available free upgrade replaces the price with the free label and counts as
            // affordable. So Message1 shows when the player can pay or has a free upgrade, and
            // Message2 shows otherwise.
            bool freeUpgrade = Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades > 0;
            UpgradeCost.text = freeUpgrade ? GameLocalization.Common.Labels.CostFree + " (" + Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades + ")" : string.Format("{0:#,##0}", cost);
            UpgradeTitle.text = string.Format("{0}  {1}", GameLocalization.Garage.Upgrades.UpgradeNoun, level);
            UpgradeName.text = upgradeName;
            StarIcon.SetActive(!costCoins);
            CoinIcon.SetActive(costCoins);
            Message1.SetActive(canAfford || freeUpgrade);
            Message2.SetActive(!(canAfford || freeUpgrade));
        }

        #endregion

    }
}
