/*
 * A five-star progress display in which every three progress points fill one star. Reset empties
 * all stars and hides the tooltip. Refresh fills the completed stars and partly fills the next
 * one.
 */
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarFreeRide
    {
        public GameObject Holder;
        public GameObject Tooltip;
        public UISprite Star1;
        public UISprite Star2;
        public UISprite Star3;
        public UISprite Star4;
        public UISprite Star5;

        public void Reset()
        {
            Star1.fillAmount = 0.0f;
            Star2.fillAmount = 0.0f;
            Star3.fillAmount = 0.0f;
            Star4.fillAmount = 0.0f;
            Star5.fillAmount = 0.0f;
            Tooltip.SetActive(false);
        }

        public void Refresh(int progress)
        {
            // Example: progress 7 gives stars 2 and remainder 1. Star1 and Star2 are then full,
            // Star3 is one third full, and Star4 and Star5 are empty. From 15 upward all five
            // stars are full.
            var stars = (int)(progress / 3.0f);
            var remainder = progress % 3.0f;

            Star1.fillAmount = stars >= 1 ? 1.0f : (stars == 0 ? remainder / 3.0f : 0.0f);
            Star2.fillAmount = stars >= 2 ? 1.0f : (stars == 1 ? remainder / 3.0f : 0.0f);
            Star3.fillAmount = stars >= 3 ? 1.0f : (stars == 2 ? remainder / 3.0f : 0.0f);
            Star4.fillAmount = stars >= 4 ? 1.0f : (stars == 3 ? remainder / 3.0f : 0.0f);
            Star5.fillAmount = stars >= 5 ? 1.0f : (stars == 4 ? remainder / 3.0f : 0.0f);
        }
    }
}
