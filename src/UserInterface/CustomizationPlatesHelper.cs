/*
 * Lets the player type custom license plate text, preview it, and buy it by rendering the plate to
 * a PNG that is then loaded back onto the car. Show reads the saved plate text and wires the
 * shared accept button to BtnCapture. Update polls the on-screen keyboard until it closes, and
 * only then shows the accept panel, if the text differs from the saved text. BtnCapture checks
 * coins, captures the image, saves the profile and charges the cost. When coins are short it hides
 * the screen behind the no-money window, whose cancel and store handlers here restore the screen
 * or leave it.
 */
using System.Collections;
using System.IO;
using Plugins.Google.Analytics;
using UnityEngine;

using Base;
using UserInterface.Dragging;

namespace UserInterface
{
    public class CustomizationPlatesHelper : UserInterfaceHelper
    {
        public CustomizationAcceptPanel AcceptPanel;

        public GameObject        FakePanel;
        public UILabel           FakePlatesLabel;

        public DragDetector CameraDragDetector;

        public Camera            ScreenshotCamera;
        public UILabel           PlatesLabel;
        public GameObject        ScreenshotRoot;
        public Transform         Plates;

        public AudioClip SuccessSound;

        /// <summary>
        /// Non-null only while a keyboard opened by BtnOpenKeyboard is in use; Update clears it
        /// when the keyboard closes.
        /// </summary>
        private TouchScreenKeyboard _keyboard;
        private string _licensePlateText;
        /// <summary>
        /// Saved plate text at the time Show ran; Update compares against it to decide whether to
        /// offer the accept panel.
        /// </summary>
        private string _licensePlateTextBefore;
        /// <summary>
        /// True whenever no keyboard is being polled, so Update does nothing until BtnOpenKeyboard
        /// sets it to false.
        /// </summary>
        private bool _keyboardDone = true;

        private void Awake()
        {
            // ScreenshotRoot is active from Awake until Start hides it, and stays hidden until
            // Show makes it visible.
            ScreenshotRoot.SetActive(true);
        }

        private void Start()
        {
            ScreenshotRoot.SetActive(false);
            InterfaceObject.SetActive(false);
            FakePanel.SetActive(false);

            _keyboardDone = true;
        }

        private void Update()
        {
            if (_keyboard != null && !_keyboardDone)
            {
                // Text is forced to upper case and cut to six characters on every frame, e.g.
                // "abc1234" becomes "ABC123", and both plate labels mirror it.
                _keyboard.text = _keyboard.text.ToUpperInvariant();
                if (_keyboard.text.Length > 6)
                    _keyboard.text = _keyboard.text.Substring(0, 6);

                _licensePlateText = _keyboard.text;
                PlatesLabel.text = _licensePlateText;
                FakePlatesLabel.text = _licensePlateText;

                // On done or cancel the typed text is kept as it is; the accept panel appears only
                // when it differs from the saved text, e.g. reopening the keyboard and closing it
                // without typing leaves an empty string, which counts as a change unless the saved
                // text was empty.
                if (_keyboard.done || _keyboard.wasCanceled)
                {
                    _keyboard = null;
                    _keyboardDone = true;

                    if (_licensePlateText != _licensePlateTextBefore)
                        StartCoroutine(AcceptPanel.Show(true));
                    else
                        StartCoroutine(AcceptPanel.Show(false));
                }
            }
        }

        public override IEnumerator Show(bool visible)
        {
            CameraDragDetector.enabled = false;

            // The button is re-enabled on every show because BtnCapture and the no-money path
            // leave it disabled.
            AcceptPanel.Button.isEnabled = true;

            ScreenshotRoot.SetActive(visible);
            FakePanel.SetActive(visible);

            // The saved plate text is reloaded on both show and hide, so any unbought typed text
            // is discarded from the labels.
            _licensePlateText = Managers.Profiles.Options.Customization.CustomLicensePlateText;
            _licensePlateTextBefore = _licensePlateText;

            PlatesLabel.text = _licensePlateText;
            FakePlatesLabel.text = _licensePlateText;

            if (visible)
            {
                AcceptPanel.CustomizationCost.gameObject.SetActive(true);
                AcceptPanel.AlreadyOwned.SetActive(false);
                AcceptPanel.ButtonLabel.text = GameLocalization.Common.Buttons.Accept;
                AcceptPanel.CustomizationCost.text = string.Format("[@] {0:#,##0}", Managers.Runner.Config.Settings.Costs.CustomLicense.Coins);
            }
            else
            {
                Managers.AppMenu.MessageWindow.Hide();
                StartCoroutine(AcceptPanel.Show(false));
                StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
                // Clearing the message target stops the shared accept button from sending
                // BtnCapture to this object once the screen is hidden.
                AcceptPanel.ButtonMessage.target = null;
                AcceptPanel.ButtonMessage.functionName = string.Empty;
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                CameraDragDetector.enabled = true;
                // The shared button sends its click by name, so it only reaches BtnCapture after
                // the transition has finished and the screen is visible.
                AcceptPanel.ButtonMessage.target = gameObject;
                AcceptPanel.ButtonMessage.functionName = "BtnCapture";
                // Below the required level the player gets a message and the button stays
                // disabled, so BtnCapture cannot be reached.
                if (Managers.Runner.Config.Settings.Costs.CustomLicense.RequiredLevel > Managers.Profiles.Player.PlayerLevel)
                {
                    Managers.AppMenu.MessageWindow.Update(string.Format(GameLocalization.Garage.LowLevel, Managers.Runner.Config.Settings.Costs.CustomLicense.RequiredLevel));
                    StartCoroutine("ShowMessageWindow");
                    AcceptPanel.Button.isEnabled = false;
                }
                else
                {
                    AcceptPanel.Button.isEnabled = true;
                }
            }

        }

        bool CapturePlates()
        {
            try
            {
                // A 256 by 128 rectangle is placed around the plate's screen point, with y flipped
                // against the screen height, e.g. plate at (500, 300) on a 720-pixel-high screen
                // gives x = 373 and y = 720 - 300 - 65 = 355.
                Rect rec = new Rect(0, 0, 256, 128);
                Vector3 platesPosition = ScreenshotCamera.WorldToScreenPoint(Plates.position);
                rec.x = platesPosition.x - 127;
                rec.y = Screen.height - platesPosition.y - 65;

                RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
                // The camera must render into the texture and that texture must be active before
                // ReadPixels; both are reset before the texture is destroyed.
                ScreenshotCamera.targetTexture = renderTexture;

                Texture2D screenShot = new Texture2D(256, 128, TextureFormat.RGB24, false);
                ScreenshotCamera.Render();
                RenderTexture.active = renderTexture;
                screenShot.ReadPixels(rec, 0, 0);
                ScreenshotCamera.targetTexture = null;
                RenderTexture.active = null;
                Destroy(renderTexture);

                byte[] bytes = screenShot.EncodeToPNG();
                Destroy(screenShot);
                string filename = GameVariables.ProfileFolder + "plates.png";
                // The PNG is written to the fixed name plates.png in the profile folder,
                // overwriting any earlier capture; SetCarLicense reads that same path.
                File.WriteAllBytes(filename, bytes);
            }
            catch (System.Exception)
            {
                // Any exception during rendering, encoding or writing makes the capture report
                // failure, and BtnCapture then returns to the customization scene without saving
                // or charging.
                return false;
            }

            return true;
        }

        IEnumerator SetCarLicense()
        {
            // When the PNG is absent the car plate is left unchanged; otherwise the file is loaded
            // through a file URL and its texture is applied once loading completes.
            if (File.Exists(GameVariables.ProfileFolder + "plates.png"))
            {
                WWW www = new WWW("file://" + GameVariables.ProfileFolder + "plates.png");
                yield return www;

                Car.Parts.SetLicensePlate(www.texture);
            }
        }

        private void PlaySound()
        {
            NGUITools.PlaySound(SuccessSound);
        }

        void BtnOpenKeyboard(GameObject button)
        {
            // Opening the keyboard clears the current text and lets Update poll the keyboard.
            _keyboardDone = false;
            _licensePlateText = string.Empty;

            PlatesLabel.text = _licensePlateText;
            FakePlatesLabel.text = _licensePlateText;
            TouchScreenKeyboard.hideInput = true;
            _keyboard = TouchScreenKeyboard.Open(PlatesLabel.text, TouchScreenKeyboardType.Default, false, false, false, false, "License plate text");
        }


        void BtnCapture(GameObject button)
        {
            // The button is disabled first so repeated taps are ignored; the success path leaves
            // this screen and the no-money path keeps the button disabled until BtnWindowCancel.
            AcceptPanel.Button.isEnabled = false;
            // Unchanged text costs nothing and just returns to the customization scene.
            if(_licensePlateText != Managers.Profiles.Options.Customization.CustomLicensePlateText)
            {
                if (Managers.Profiles.Player.OwnedCoins >= Managers.Runner.Config.Settings.Costs.CustomLicense.Coins)
                {
                    if (CapturePlates())
                    {
                        // The plate texture is loaded asynchronously, while the profile save,
                        // scene change and charge below run at once.
                        StartCoroutine(SetCarLicense());

                        Managers.Profiles.Options.Customization.CustomLicensePlate = true;
                        Managers.Profiles.Options.Customization.CustomLicensePlateText = _licensePlateText;
                        Managers.Profiles.Save(false, true);

                        Managers.Profiles.Player.Statistics.Totals.ChangedLicensePlates++;

                        ShowScene(SceneType.CarCustomization);
                        GoogleAnalytics.SendEvent("customization", "plates", "change", Managers.Runner.Config.Settings.Costs.CustomLicense.Coins);
                        // ActionSpend receives the configured coin cost and experience for a
                        // custom license; the success sound follows after a 0.3 second delay.
                        Managers.Profiles.ActionSpend(0, Managers.Runner.Config.Settings.Costs.CustomLicense.Coins, Managers.Runner.Config.Settings.Costs.CustomLicense.Experience);
                        Invoke("PlaySound",0.3f);
                        Management.AppRunner.Achieve(Management.AppRunner.AchievementsTypes.CarCustomPlates, Management.AppRunner.AchievementsTypes.PlayerLevel);
                        Management.AppRunner.Rate(Management.AppRunner.RatingSystemStarterType.CarCustomize);
                    }
                    else
                        ShowScene(SceneType.CarCustomization);
                }
                else if(Managers.Profiles.Player.OwnedCoins < Managers.Runner.Config.Settings.Costs.CustomLicense.Coins)
                {
                    AcceptPanel.NoMoneyWindow.Refresh(gameObject);
                    StartCoroutine(AcceptPanel.NoMoneyWindow.Show(true));
                    AcceptPanel.Button.isEnabled = false;

                    FakePanel.SetActive(false);
                    InterfaceObject.SetActive(false);
                    ScreenshotRoot.SetActive(false);
                }
            }
            else
                ShowScene(SceneType.CarCustomization);
        }

        /// <summary>
        /// Restores what the no-money branch of BtnCapture hid and rewires the accept button to
        /// BtnCapture so the player can try again.
        /// </summary>
        void BtnWindowCancel()
        {
            AcceptPanel.NoMoneyWindow.Refresh(null);
            StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
            AcceptPanel.ButtonMessage.target = gameObject;
            AcceptPanel.ButtonMessage.functionName = "BtnCapture";
            AcceptPanel.Button.isEnabled = true;

            FakePanel.SetActive(true);
            InterfaceObject.SetActive(true);
            ScreenshotRoot.SetActive(true);
        }

        /// <summary>
        /// Closes the no-money window and goes to the coin store instead of returning to this
        /// screen.
        /// </summary>
        void BtnWindowStore()
        {
            AcceptPanel.NoMoneyWindow.Refresh(null);
            StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
            ShowScene(SceneType.StoreCoins);
        }
    }
}
