/*
 * Reminder window that, when shown, fills its description with the shared reminder message
 * formatted around a phrase chosen from the selected owned car's fuel and damage. It then hands
 * off to the base Show coroutine for the visibility change. Start moves the window to y 600 and
 * deactivates it so it begins hidden.
 */
using Management;
using System;
using System.Collections;
using UnityEngine;

namespace UserInterface
{
    public class GarageMechanicReminderWindow : UserInterfaceHelper
    {
        public UILabel Description;

        #region Functions

        private void Start()
        {
            this.InterfaceObject.transform.localPosition = new Vector3(0.0f, 600.0f, 0.0f);
            this.InterfaceObject.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                // Setup text to read
                if (AppRunner.CarInfo.Owned.CurrentFuel < AppRunner.CarInfo.Owned.MaxFuel && AppRunner.CarInfo.Owned.CurrentDamage > 0)
                {
                    // Checked first so a car that is both under max fuel and damaged gets the
                    // combined phrase; if neither holds, the label keeps whatever text it had
                    // before.
                    this.Description.text = String.Format(GameLocalization.Garage.Mechanic.ReminderMessage, GameLocalization.Garage.Mechanic.ItNeedsToBeRefRep);
                }
                else if(AppRunner.CarInfo.Owned.CurrentFuel < AppRunner.CarInfo.Owned.MaxFuel)
                {
                    this.Description.text = String.Format(GameLocalization.Garage.Mechanic.ReminderMessage, GameLocalization.Garage.Mechanic.ItNeedsToBeRefueled);
                }
                else if(AppRunner.CarInfo.Owned.CurrentDamage > 0)
                {
                    this.Description.text = String.Format(GameLocalization.Garage.Mechanic.ReminderMessage, GameLocalization.Garage.Mechanic.ItNeedsToBeRepaired);
                }
            }

            yield return StartCoroutine(base.Show(visible));
        }

        #endregion Functions
    }
}
