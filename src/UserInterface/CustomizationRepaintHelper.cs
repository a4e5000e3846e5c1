/*
 * Shows a scrollable row of paint color tiles, previews a tapped color on the car and lets the
 * player unlock or apply it. Initialize builds one tile per configured repaint color, with each
 * tile's ColorNr equal to its list index. SwitchColor and SelectedColor rely on that match. The
 * owned colors come from a comma-separated string on the car. UpdateAcceptPanelAfterSwitchingColor
 * rewires the shared accept button to BtnAcceptChange for owned colors or to BtnAccept for locked
 * ones. Hiding the screen reverts the preview to the car's saved color, so an unbought color is
 * never kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Plugins.Google.Analytics;
using UnityEngine;
using UserInterface.Dragging;

using Base;

namespace UserInterface
{
    public class CustomizationRepaintHelper : UserInterfaceHelper
    {
        public DragDetector CameraDragDetector;

        public CustomizationAcceptPanel AcceptPanel;

        public UIPanel DraggablePanel;
        public UIScrollBar ScrollBar;
        public UIGrid Grid;
        public GameObject PrefabTile;
        public AudioClip SuccessSound;

        public Transform CurrentTileIcon;

        public string BackDefault;
        public string BackSelected;

        /// <summary>
        /// Indexes of colors the car owns, parsed from the car's owned-colors string and extended
        /// by ProcessUnlocking.
        /// </summary>
        private List<int> _ownedColors;
        private int _selectedColorNr;
        private readonly List<CustomizationRepaintTile> _tiles = new List<CustomizationRepaintTile>();

        /// <summary>
        /// Offset at which the current-color marker sits inside whichever tile it is reparented to.
        /// </summary>
        private static Vector3 _currentLocalPos = new Vector3(110, -35, 0);

        private void Awake()
        {
            InterfaceObject.SetActive(true);
            // Panel and scroll bar are active from Awake until Start hides the interface.
            DraggablePanel.gameObject.SetActive(true);
            ScrollBar.gameObject.SetActive(true);
        }

        private void Start()
        {
            InterfaceObject.SetActive(false);
            PrefabTile.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            CameraDragDetector.enabled = false;

            if (!visible)
            {
                // The preview reverts to the car's saved color before hiding; the message
                // coroutine is stopped by name, which works because it is started by name below.
                SwitchColor(Car.Owned.BodyColorNr);
                ScrollBar.gameObject.SetActive(false);
                Managers.AppMenu.MessageWindow.Hide();
                StartCoroutine(AcceptPanel.Show(false));
                StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
                AcceptPanel.ButtonMessage.target = null;
                AcceptPanel.ButtonMessage.functionName = string.Empty;
                StopCoroutine("ShowMessageWindow");
                Managers.AppMenu.MessageWindow.Hide();
            }
            else
            {
                AcceptPanel.ButtonLabel.text = GameLocalization.Common.Buttons.Unlock;
                ScrollBar.gameObject.SetActive(true);
                if (IsInitialized)
                {
                    // Tiles exist only after Initialize, so on later shows the locks and current
                    // marker are refreshed from the car's owned colors instead of being rebuilt.
                    RefreshInitializedTiles();
                }
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                CameraDragDetector.enabled = true;
                SwitchColor(Car.Owned.BodyColorNr);
                UpdateAcceptPanelAfterSwitchingColor();
                StartCoroutine(AcceptPanel.Show(true));

                UIDraggablePanel drag = DraggablePanel.GetComponent<UIDraggablePanel>();
                drag.ResetPosition();
                // Scroll position is the selected index over the last index, e.g. color 3 of 10
                // tiles gives 3 / 9 ≈ 0.33.
                ScrollBar.value = _selectedColorNr * 1.0f / (_tiles.Count - 1);

                if (Managers.Runner.Config.Settings.Costs.CustomPaint.RequiredLevel > Managers.Profiles.Player.PlayerLevel)
                {
                    Managers.AppMenu.MessageWindow.Update(string.Format(GameLocalization.Garage.LowLevel, Managers.Runner.Config.Settings.Costs.CustomPaint.RequiredLevel));
                    StartCoroutine("ShowMessageWindow");
                }
            }
        }

        Color SelectedColor
        {
            // Index into the configured color array; valid because tile n was built for color n.
            get { return Managers.Runner.Config.Customization.RepaintColors[_selectedColorNr]; }
        }

        private void SwitchColor(int newColorNr)
        {
            // The tile list is indexed by color number, so the old tile's background is reset
            // before the new one is highlighted; the car body is tinted as a preview only, while
            // its saved color stays unchanged.
            _tiles[_selectedColorNr].UpdateBackImage(BackDefault);
            _selectedColorNr = newColorNr;
            _tiles[_selectedColorNr].UpdateBackImage(BackSelected);

            Car.Parts.Materials.SetBodyColor(SelectedColor);
        }

        private void UpdateAcceptPanelAfterSwitchingColor()
        {
            AcceptPanel.Button.isEnabled = true;
            AcceptPanel.ButtonMessage.target = gameObject;
            
            // Owned colors apply for free through BtnAcceptChange; locked colors route to
            // BtnAccept with the coin cost shown.
            if (_ownedColors.Contains(_selectedColorNr))
            {
                AcceptPanel.ButtonMessage.functionName = "BtnAcceptChange";
                AcceptPanel.ButtonLabel.text = GameLocalization.Common.Buttons.Accept;
                AcceptPanel.CustomizationCost.gameObject.SetActive(false);
                AcceptPanel.AlreadyOwned.SetActive(true);
            }
            else
            {
                AcceptPanel.ButtonMessage.functionName = "BtnAccept";
                AcceptPanel.ButtonLabel.text = GameLocalization.Common.Buttons.Unlock;
                AcceptPanel.CustomizationCost.text = string.Format("[@] {0:#,##0}", Managers.Runner.Config.Settings.Costs.CustomPaint.Coins);
                AcceptPanel.CustomizationCost.gameObject.SetActive(true);
                AcceptPanel.AlreadyOwned.SetActive(false);

                // Too low a level disables unlocking; otherwise free repaints replace the cost
                // text, e.g. two left shows the free label followed by " (2)".
                if(Managers.Runner.Config.Settings.Costs.CustomPaint.RequiredLevel > Managers.Profiles.Player.PlayerLevel)
                {
                    AcceptPanel.Button.isEnabled = false;
                }
                else if (Managers.Profiles.Player.UnlockedFeatures.FreeRepaints > 0)
                {
                    AcceptPanel.CustomizationCost.text = GameLocalization.Common.Labels.CostFree + " (" + Managers.Profiles.Player.UnlockedFeatures.FreeRepaints + ")";
                }
            }
        }

        void RefreshInitializedTiles()
        {
            _ownedColors = new List<int>();
            // Empty entries are skipped, e.g. "0,3,,7" yields 0, 3 and 7; a non-numeric entry
            // makes int.Parse throw.
            foreach (var color in Management.AppRunner.CarInfo.Owned.OwnedColors.Split(','))
            {
                if (string.IsNullOrEmpty(color)) continue;

                _ownedColors.Add(int.Parse(color));
            }

            foreach (var tile in _tiles)
            {
                tile.LockedIcon.SetActive(!_ownedColors.Contains(tile.ColorNr));
                if (tile.ColorNr == Management.AppRunner.CarInfo.Owned.BodyColorNr)
                {
                    CurrentTileIcon.parent = tile.transform;
                    CurrentTileIcon.localPosition = _currentLocalPos;
                }
            }
        }

        protected override void Initialize()
        {
            // Static widgets are turned off while tiles are created and moved, and turned back on
            // once the grid is laid out.
            DraggablePanel.widgetsAreStatic = false;

            _ownedColors = new List<int>();
            foreach (var color in Management.AppRunner.CarInfo.Owned.OwnedColors.Split(','))
            {
                if (string.IsNullOrEmpty(color)) continue;

                _ownedColors.Add(int.Parse(color));
            }

            Vector4 clipRange = DraggablePanel.clipRange;
            // The clip window is centred at half the fixed screen width and spans the full width,
            // and the panel is shifted left by half that width to match.
            clipRange.x = UserInterfaceHelper.ScreenFixedWidth / 2;
            clipRange.z = UserInterfaceHelper.ScreenFixedWidth;
            DraggablePanel.clipRange = clipRange;

            Vector3 localPosition = DraggablePanel.transform.localPosition;
            localPosition.x = UserInterfaceHelper.ScreenFixedWidth / -2;
            DraggablePanel.transform.localPosition = localPosition;

            UIDraggablePanel drag = DraggablePanel.GetComponent<UIDraggablePanel>();
            drag.ResetPosition();

            PrefabTile.SetActive(true);
            Transform gridRoot = Grid.transform;

            for (int i = 0; i < Managers.Runner.Config.Customization.RepaintColors.Length; i++)
            {
                // Each clone is named and offset by one cell width per index; its lock icon shows
                // unless the color is owned, and the current-color marker moves onto the car's
                // present color.
                GameObject instance = Instantiate(PrefabTile) as GameObject;
                instance.transform.parent = gridRoot;
                instance.name = "Item_" + i;
                instance.transform.localPosition = new Vector3(Grid.cellWidth * i, 0, 0);
                instance.transform.localScale = Vector3.one;
                
                CustomizationRepaintTile repaintTile = instance.GetComponent<CustomizationRepaintTile>();
                repaintTile.ColorNr = i;
                repaintTile.UpdateColor(Managers.Runner.Config.Customization.RepaintColors[i]);
                repaintTile.LockedIcon.SetActive(!_ownedColors.Contains(i));
                if (i == Management.AppRunner.CarInfo.Owned.BodyColorNr)
                {
                    CurrentTileIcon.parent = instance.transform;
                    CurrentTileIcon.localPosition = _currentLocalPos;
                }
                _tiles.Add(repaintTile);
            }

            // The prefab is destroyed after cloning, so Initialize must run only once per
            // instance.
            Destroy(PrefabTile);
            Grid.Reposition();
            drag.ResetPosition();
            DraggablePanel.widgetsAreStatic = true;
        }

        private void PlaySound()
        {
            NGUITools.PlaySound(SuccessSound);
        }

        void ProcessUnlocking()
        {
            DraggablePanel.widgetsAreStatic = false;
            // Unlocking both applies and records the color, then refreshes the tile and accept
            // panel, which now treat the color as owned.
            Car.Owned.BodyColorNr = _selectedColorNr;
            Car.Owned.AddColor(_selectedColorNr);

            Managers.Profiles.Player.Statistics.Totals.ChangedColor++;

            _ownedColors.Add(_selectedColorNr);
            // The lookup by ColorNr guards against a missing tile, and the marker and lock are
            // updated only when one is found.
            CustomizationRepaintTile currentTile = _tiles.FirstOrDefault(t => t.ColorNr == _selectedColorNr);
            if (currentTile != null)
            {
                CurrentTileIcon.parent = currentTile.transform;
                CurrentTileIcon.localPosition = _currentLocalPos;
                currentTile.LockedIcon.SetActive(false);
            }

            UpdateAcceptPanelAfterSwitchingColor();
            Invoke("PlaySound", 0.3f);

            DraggablePanel.Refresh();
            DraggablePanel.widgetsAreStatic = true;
        }

        void BtnRepaint(GameObject button)
        {
            // The tapped tile's GameObject arrives as the argument, and its ColorNr picks the
            // color to preview.
            CustomizationRepaintTile repaintButtonScript = button.GetComponent<CustomizationRepaintTile>();
            SwitchColor(repaintButtonScript.ColorNr);
            UpdateAcceptPanelAfterSwitchingColor();
        }

        /// <summary>
        /// Applies an already owned color without any charge and returns to the customization
        /// scene.
        /// </summary>
        private void BtnAcceptChange()
        {
            CustomizationRepaintTile repaintTileScript = _tiles.FirstOrDefault(t => t.ColorNr == _selectedColorNr);
            if (repaintTileScript != null)
            {
                CurrentTileIcon.parent = repaintTileScript.transform;
                CurrentTileIcon.localPosition = _currentLocalPos;
                repaintTileScript.LockedIcon.SetActive(false);
            }
            Car.Owned.BodyColorNr = _selectedColorNr;

            ShowScene(SceneType.CarCustomization);
        }

        private void BtnAccept()
        {
            AcceptPanel.Button.isEnabled = false;
            
            // Choosing the car's current color just leaves the screen.
            if (Car.Owned.BodyColorNr != _selectedColorNr)
            {
                // A free repaint is used before coins: the counter is decreased after unlocking
                // and only experience is passed to ActionSpend.
                if (Managers.Profiles.Player.UnlockedFeatures.FreeRepaints > 0)
                {
                    ProcessUnlocking();
                    Managers.Profiles.Player.UnlockedFeatures.FreeRepaints--;
                    Managers.Profiles.ActionSpend(0, 0, Managers.Runner.Config.Settings.Costs.CustomPaint.Experience);
                    GoogleAnalytics.SendEvent("customization", "color", "free", 0);
                    Management.AppRunner.Achieve(Management.AppRunner.AchievementsTypes.CarCustomColors, Management.AppRunner.AchievementsTypes.PlayerLevel);
                }
                else
                {
                    if (Managers.Runner.Config.Settings.Costs.CustomPaint.Coins <= Managers.Profiles.Player.OwnedCoins)
                    {
                        ProcessUnlocking();
                        Managers.Profiles.ActionSpend(0, Managers.Runner.Config.Settings.Costs.CustomPaint.Coins, Managers.Runner.Config.Settings.Costs.CustomPaint.Experience);
                        GoogleAnalytics.SendEvent("customization", "color", "unlock", Managers.Runner.Config.Settings.Costs.CustomPaint.Coins);
                        Management.AppRunner.Achieve(Management.AppRunner.AchievementsTypes.CarCustomColors, Management.AppRunner.AchievementsTypes.PlayerLevel);
                        Management.AppRunner.Rate(Management.AppRunner.RatingSystemStarterType.CarCustomize);
                    }
                    else
                    {
                        // With too few coins the no-money window opens and the button stays
                        // disabled until BtnWindowCancel re-enables it.
                        AcceptPanel.NoMoneyWindow.Refresh(gameObject);
                        StartCoroutine(AcceptPanel.NoMoneyWindow.Show(true));
                        AcceptPanel.Button.isEnabled = false;
                    }
                }
            }
            else
                ShowScene(SceneType.CarCustomization);
        }

        /// <summary>
        /// Re-enables the accept button that BtnAccept disabled, leaving the color preview as it
        /// was.
        /// </summary>
        void BtnWindowCancel()
        {
            AcceptPanel.NoMoneyWindow.Refresh(null);
            StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
            AcceptPanel.Button.isEnabled = true;
        }

        void BtnWindowStore()
        {
            AcceptPanel.NoMoneyWindow.Refresh(null);
            StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
            ShowScene(SceneType.StoreCoins);
        }
    }
}
