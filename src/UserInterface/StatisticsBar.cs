/*
 * Shows one named stat as a bar plus a separate upgrade bar. Start zeroes both widths; one Refresh
 * overload sets the base bar and a level-out-of-three label, and the other sets only the upgrade
 * bar.
 */
using Base;

namespace UserInterface
{
    public class StatisticsBar : BaseBehaviour
    {
        public string Name;
        public string LocalizationCode;
        public UILabel NameLabel;
        public UISprite Bar;
        public UISprite UpgradeBar;

        private void Start()
        {
            NameLabel.text = Name;
            AdjustWidth(Bar, 0f, 0f);
            AdjustWidth(UpgradeBar, 0f, 0f);
        }

        public void Refresh(int upgradeLevel, float value)
        {
            NameLabel.text = string.Format("{0}   ({1}/3)", Localization.instance.Get(LocalizationCode), upgradeLevel);
            AdjustWidth(Bar, value, 0.4f);
        }

        public void Refresh(float upgradeValue)
        {
            AdjustWidth(UpgradeBar, upgradeValue, 0f);
        }
    }
}
