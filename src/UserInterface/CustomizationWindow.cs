using UnityEngine;

namespace UserInterface
{
    /// <summary>
    /// Popup with Cancel and Store buttons, used as the not-enough-coins window.
    /// </summary>
    public class CustomizationWindow : UserInterfaceHelper
    {
        public UIButtonMessage BtnCancel;
        public UIButtonMessage BtnStore;

        private void Start()
        {
            // Starts the popup 600 units above centre and inactive, presumably the starting point
            // for its show animation.
            InterfaceObject.transform.localPosition = new Vector3(0, 600, 0);
            InterfaceObject.SetActive(false);
        }

        /// <summary>
        /// This method refreshes the parentObject for both buttons
        /// </summary>
        /// <param name="target">UI component than needs to process button and decide what to do</param>
        public void Refresh(GameObject target)
        {
            // NGUI UIButtonMessage sends its function to target, so the caller decides which
            // handler methods receive the clicks. Passing null detaches both buttons.
            BtnCancel.target = target;
            BtnStore.target = target;
        }
    }
}
