/*
 * Drives the customization menu: on each show or hide it pauses camera dragging during the base
 * transition and disables the color and rims buttons when the current car type is HotRod. Dragging
 * comes back only after a visible transition completes.
 */
using System.Collections;
using UnityEngine;

using UserInterface.Base;
using UserInterface.Dragging;
using Base;

namespace UserInterface
{
    public class CustomizationHelper : UserInterfaceHelper
    {
        public DragDetector CameraDragDetector;

        public BottomButton BtnColor;
        public BottomButton BtnRims;

        // INSTANCE METHODS

        void Start()
        {
            InterfaceObject.transform.localPosition = new Vector3(0, -150, 0);
            // Activating and then deactivating at once leaves the interface hidden after Start.
            InterfaceObject.SetActive(true);
            InterfaceObject.SetActive(false);
        }


        public override IEnumerator Show(bool visible)
        {
            // Camera dragging stays off for the whole transition and is turned back on below only
            // when showing.
            CameraDragDetector.enabled = false;

            BtnColor.IsEnabled = !(Management.AppRunner.CarInfo.Type == (int)Management.AppRunner.CarType.HotRod);
            BtnRims.IsEnabled = !(Management.AppRunner.CarInfo.Type == (int)Management.AppRunner.CarType.HotRod);

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                CameraDragDetector.enabled = true;
            }
        }

        void BottomButtonClick(SceneType scene)
        {
            ShowScene(scene);
        }
    }
}
