using System.Collections;
using System.IO;
using System.Linq;
using Base;
using Cameras;
using Cars;
using UnityEngine;
using UserInterface.Dragging;

namespace UserInterface
{
    /// <summary>
    /// Garage screen. It shows the runner's car on the garage model with its statistics, the
    /// unlock panel while that car is not owned, and the bottom menu leading to the car screens.
    /// </summary>
    public class GarageHelper : UserInterfaceHelper
    {
        /// <summary>
        /// Garage room, switched on and off by the menu; the car shown is placed under it.
        /// </summary>
        public GameObject GarageModel;
        /// <summary>
        /// Fixed reflection of the garage room for the car's materials and rims.
        /// </summary>
        public Cubemap GarageCubemap;
        public CameraGarage GarageCamera;
        public DragDetector CameraDragDetector;
        public StatisticsHelper Statistics;
        public GarageUnlockPanel UnlockPanel;
        public GarageBottomMenu BottomMenu;

        #region Interface

        private void Start()
        {
            // Turned on then off at once, so the bottom buttons have run their Awake before the
            // first Show sets them.
            InterfaceObject.SetActive(true);
            InterfaceObject.SetActive(false);
            BottomMenu.TooltipSelectCar.SetActive(false);
        }

        protected override void Initialize()
        {
            // A bought car opens the bottom menu and shows its own statistics; the unlock window
            // has already refreshed the car info.
            UnlockPanel.UnlockWindow.Bought += (stars, coins, xp) =>
            {
                BottomMenu.RefreshBottomMenu();
                Statistics.Refresh();
            };
        }

        #endregion

        #region Action

        public override IEnumerator Show(bool visible)
        {
            // Camera dragging is off during the transition and turned back on only once the garage
            // is fully shown.
            CameraDragDetector.enabled = false;

            if (visible)
            {
                // The car picker only sets the runner's car, so the car info and the model shown
                // follow it here.
                Managers.Runner.UpdateCarInfo(Managers.Profiles.Player);
                yield return StartCoroutine(ShowCar());

                BottomMenu.RefreshBottomMenu();
            }
            else
            {
                BottomMenu.TooltipSelectCar.SetActive(false);
                StartCoroutine(UnlockPanel.UnlockWindow.Show(false));
            }

            // Statistics are shown for any picked car, the unlock panel only while it is not owned.
            StartCoroutine(Statistics.Show(visible && IsCarTypeSelected));
            StartCoroutine(UnlockPanel.Show(visible && IsCarTypeSelected && Car.Owned == null));

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                CameraDragDetector.enabled = true;

                // With no car picked only the cars button leads on, and the tooltip points at it.
                if (!IsCarTypeSelected)
                {
                    StartCoroutine(ShowTooltip(BottomMenu.TooltipSelectCar, TooltipShortDelay));
                }
            }
        }

        /// <summary>
        /// Keeps the model already shown while it is the runner's car. Otherwise the old model is
        /// removed and the car's scene is loaded additively, placed like the game's loader places
        /// it, and dressed as the profile owns it.
        /// </summary>
        private IEnumerator ShowCar()
        {
            if (Car.Prefab != null && Car.Prefab.CarType == CarType)
            {
                yield break;
            }

            if (Car.Prefab != null)
            {
                Destroy(Car.Prefab.gameObject);
            }
            Car.Prefab = null;
            Car.Parts = null;
            GarageCamera.Target = null;

            if (!IsCarTypeSelected)
            {
                yield break;
            }

            ShowLoadingWindow(GameLocalization.Game.Labels.LoadingCar);

            var loading = Application.LoadLevelAdditiveAsync(Managers.Runner.GetCarStageName());
            while (!loading.isDone)
            {
                yield return null;
            }

            // The removed model lives until the end of the frame, so the new one is found by type.
            var car = FindObjectsOfType(typeof(CarPrefab)).Cast<CarPrefab>().First(c => c.CarType == CarType);

            // The local pose is read before reparenting and reapplied under the garage model with
            // y at 0.
            var pos = car.transform.localPosition;
            var rot = car.transform.localRotation;
            pos.y = 0;
            car.transform.parent = GarageModel.transform;
            car.transform.localPosition = pos;
            car.transform.localRotation = rot;

            Car.Prefab = car;
            Car.Parts = car.GetComponent<CarParts>();
            GarageCamera.Target = car.transform;

            // A car not owned keeps the colour and rims it was loaded with.
            if (Car.Owned != null)
            {
                Car.Parts.Materials.SetBodyColor(Managers.Runner.Config.Customization.RepaintColors[Car.Owned.BodyColorNr]);
                var rim = Managers.Runner.Config.Customization.Rims[Car.Owned.RimsSetNr];
                var mat = Managers.Runner.Config.Customization.RimMaterials.First(m => m.RimColor == rim.RimColor);
                Car.Parts.Wheels.SetWheelSet(rim, mat.RimMaterial);
            }

            Car.Parts.SetCubemap(GarageCubemap);
            Car.Parts.SetQuality(Managers.Profiles.Options.Graphics.HighQuality);

            if (Managers.Profiles.Options.Customization.CustomLicensePlate && File.Exists(GameVariables.ProfileFolder + "plates.png"))
            {
                var www = new WWW("file://" + GameVariables.ProfileFolder + "plates.png");
                yield return www;
                Car.Parts.SetLicensePlate(www.texture);
            }
            else
            {
                Car.Parts.SetLicensePlate(Managers.Runner.Config.Customization.DefaultLicensePlate);
            }

            HideLoadingWindow();
        }

        #endregion

        #region UI events

        void BottomButtonClick(SceneType scene)
        {
            ShowScene(scene);
        }

        #endregion
    }
}
