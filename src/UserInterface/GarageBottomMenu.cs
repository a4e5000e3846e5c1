using System;
using UnityEngine;
using UserInterface.Base;

namespace UserInterface
{
    [Serializable]
    public class GarageBottomMenu
    {
        public GameObject TooltipSelectCar;
        public BottomButton BtnCars;
        public BottomButton BtnUpgrades;
        public BottomButton BtnCustomization;
        public BottomButton BtnMechanic;
        public BottomButton BtnDrive;

        /// <summary>
        /// Only owned cars can use upgrades, customization, mechanic or driving; the cars button is
        /// never changed here, so browsing stays possible.
        /// </summary>
        public void RefreshBottomMenu()
        {
            bool owned = Management.AppRunner.CarInfo.Owned != null;
            // The HotRod car is excluded from upgrades even when owned; it is bought with every
            // upgrade already at 3.
            BtnUpgrades.IsEnabled = owned && (Management.AppRunner.CarInfo.Type != (int)Management.AppRunner.CarType.HotRod);
            BtnCustomization.IsEnabled = owned;
            BtnMechanic.IsEnabled = owned;
            BtnDrive.IsEnabled = owned;
        }
    }
}
