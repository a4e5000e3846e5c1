/*
 * Inspector references for the toolbar's currency display: the store button with its glow object
 * and interval, and the currency label.
 */
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarCurrency
    {
        //Tool Bar - Currency
        public Transform Parent;
        public UIImageButton StoreButton;
        public UILabel CurrencyLabel;
        public GameObject StoreButtonGlow;
        public int StoreButtonGlowInterval;
       
    }
}
