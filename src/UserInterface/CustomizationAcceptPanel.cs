/*
 * Holds references to the shared accept button, its label and message target, cost label, owned
 * marker and no-money window, which the customization helpers reconfigure, and starts hidden at a
 * fixed local position.
 */
using UnityEngine;

namespace UserInterface
{
    public class CustomizationAcceptPanel : UserInterfaceHelper
    {
        public CustomizationWindow NoMoneyWindow;
        public UIImageButton Button;
        public UILabel ButtonLabel;
        public UIButtonMessage ButtonMessage;
        public GameObject AlreadyOwned;
        public UILabel CustomizationCost;

        private void Start()
        {
            InterfaceObject.transform.localPosition = new Vector3(190, 40, 0);
            InterfaceObject.SetActive(false);
        }
    }
}
