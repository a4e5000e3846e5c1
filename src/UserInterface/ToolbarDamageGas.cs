/*
 * Drives the toolbar's fuel and damage gauges from the player profile and the owned car. Update
 * picks one of two views. While the unlimited fuel/repair timer is above zero, it shows a
 * countdown label in place of the bars. Otherwise it fills the bars from the owned car's fuel and
 * damage, or hides the whole gauge when no car is owned or Hidden is set.
 * ToolbarDamageGasAnimation restarts a list of tweens and reports how long they run.
 */
using System.Collections.Generic;
using Base;
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarDamageGas
    {
        //Tool bar - Damage Gas
        public GameObject Holder;

        //Normal
        public GameObject NormalHolder;
        public UISprite FuelBar;
        public UISprite DamageBar;

        //Unlimited
        public GameObject UnlimitedHolder;
        public UILabel UnlimitedTime;
        public UILabel UnlimitedLabel;

        //Animations
        public ToolbarDamageGasAnimation FuelAnim;
        public ToolbarDamageGasAnimation DamageAnim;

        [HideInInspector] public bool Hidden;

        /// <summary>
        /// Returns true only in the unlimited case. That branch leaves Holder's active state as the
        /// previous call set it.
        /// </summary>
        public bool Update()
        {
            if (UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0)
            {
                NormalHolder.SetActive(false);
                UnlimitedHolder.SetActive(true);
                UnlimitedTime.text = BaseBehaviour.FormatTimeHoursMinutesSeconds(UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds);
                UnlimitedLabel.text = GameLocalization.Game.Labels.UnlimitedFR;
                return true;
            }
            if (Management.AppRunner.CarInfo.Owned != null && !Hidden)
            {
                NormalHolder.SetActive(true);
                UnlimitedHolder.SetActive(false);

                // The fuel fill is CurrentFuel/MaxFuel, so 30 of 40 gives 0.75. Multiplying by
                // 1.0f forces float division.
                var gasPercent = (Management.AppRunner.CarInfo.Owned.CurrentFuel * 1.0f) / (Management.AppRunner.CarInfo.Owned.MaxFuel);
                // The damage bar shows what is left: (MaxDamage - CurrentDamage)/MaxDamage. For
                // example, 25 damage out of 100 fills 0.75, and a fully damaged car shows an empty
                // bar.
                var damagePercent = ((Management.AppRunner.CarInfo.Owned.MaxDamage - Management.AppRunner.CarInfo.Owned.CurrentDamage) * 1.0f) / (Management.AppRunner.CarInfo.Owned.MaxDamage);

                FuelBar.fillAmount = gasPercent;
                DamageBar.fillAmount = damagePercent;
                Holder.SetActive(true);
            }
            else
            {
                Holder.SetActive(false);
            }
            return false;
        }
    }

    [System.Serializable]
    public class ToolbarDamageGasAnimation
    {
        public GameObject Holder;
        public List<UITweener> Tweens;

        public float PlayAnim()
        {
            Holder.SetActive(true);
            foreach (var tween in Tweens)
            {
                tween.Reset();
                tween.Play(true);
            }
            // The first tween's duration stands for the whole animation, so Tweens must hold at
            // least one entry.
            return Tweens[0].duration;
        }
    }
}
