/*
 * Shows a returning-player reward with a coin or star icon and the amount, and credits it when the
 * button is pressed. CoinsReward and RewardValue are read during Show and again on the button
 * press, so they must be set before the window is shown.
 */
using UnityEngine;

namespace UserInterface
{
    public class WelcomeBackHelper : UserInterfaceHelper
    {
        public UISprite CoinIcon;
        public UISprite StarIcon;
        public UILabel CoinsLabel;

        [HideInInspector]
        public bool NotificationReward, CoinsReward;
        [HideInInspector]
        public int RewardValue;
        // INSTANCE METHODS

        private void Start()
        {
            InterfaceObject.transform.position = new Vector3(0, 600, 2);
            InterfaceObject.SetActive(false);
        }

        public override System.Collections.IEnumerator Show(bool visible)
        {
            if (visible)
            {
                // The icon that applies is shown and the other hidden, so reusing this window
                // with the other reward type shows that type's icon.
                if(CoinsReward)
                {
                    StarIcon.gameObject.SetActive(false);
                    CoinIcon.gameObject.SetActive(true);
                }
                else
                {
                    CoinIcon.gameObject.SetActive(false);
                    StarIcon.gameObject.SetActive(true);
                }

                // The amount is shown without thousands separators, unlike the tutorial window.
                CoinsLabel.text = RewardValue.ToString();
            }

            yield return StartCoroutine(base.Show(visible));
        }

        private void BtnGetRewardClick(GameObject button)
        {
            // Coin rewards go in ActionEarn's second argument; otherwise the value goes in the
            // first, matching the star icon shown.
            if (CoinsReward)
            {
                Managers.Profiles.ActionEarn(0, RewardValue, 0);
            }
            else
            {
                Managers.Profiles.ActionEarn(RewardValue, 0, 0);
            }
            // The main menu is shown after crediting, whichever reward type was given.
            ShowScene(SceneType.MainMenu);
        }
    }
}
