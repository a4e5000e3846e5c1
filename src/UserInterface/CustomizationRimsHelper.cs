/*
 * Runs the garage screen for picking wheel rims. It shows a scrolling tile for each configured
 * rim, four color buttons that filter the tiles to one rim color, and an accept panel that unlocks
 * or equips the previewed rim. Initialize builds the tiles so that tile i matches config rim i,
 * and SwitchRim, UpdateColorButtons and the button handlers all index _tiles by that rim number.
 * Selecting a tile or a color changes only the previewed model and the panel; ProcessUnlocking and
 * BtnAcceptChange write to the car's owned data, and hiding reverts the preview to the equipped
 * rim. The button handlers are reached by name through NGUI button messages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Management;
using Plugins.Google.Analytics;
using UnityEngine;
using UserInterface.Dragging;
using Random = UnityEngine.Random;

namespace UserInterface
{
    public class CustomizationRimsHelper : UserInterfaceHelper
    {
        /// <summary>
        /// Offset of the current-rim marker inside whichever tile it is parented to.
        /// </summary>
        private static Vector3 _currentLocalPos = new Vector3(110, -35, 0);
        public DragDetector CameraDragDetector;
        public CustomizationAcceptPanel AcceptPanel;

        public GameObject RimColorsPanel;
        public UIPanel DraggablePanel;
        public UIScrollBar ScrollBar;
        public UIGrid Grid;
        public GameObject PrefabTile;

        public AudioClip SuccessSound;
        public Transform CurrentTileIcon;

        public string BackDefault;
        public string BackSelected;

        public CustomizationRepaintTile SilverButton;
        public CustomizationRepaintTile BlackButton;
        public CustomizationRepaintTile ChromeButton;
        public CustomizationRepaintTile GoldButton;

        /// <summary>
        /// Owned rim numbers parsed from the car's comma-separated list. The list is rebuilt on
        /// each show after the first and appended to on unlock.
        /// </summary>
        private List<int> _ownedRims;
        private readonly List<CustomizationRepaintTile> _tiles = new List<CustomizationRepaintTile>();
        /// <summary>
        /// Config entry for the previewed rim; _selectedRimNr is an index into both the rims config
        /// and _tiles.
        /// </summary>
        private ConfigCustomizationWheel SelectedRim
        {
            get { return Managers.Runner.Config.Customization.Rims[_selectedRimNr]; }
        }
        /// <summary>
        /// The first material whose color matches the previewed rim's color; LINQ First throws if
        /// no material matches.
        /// </summary>
        private ConfigCustomizationRimMaterial SelectedRimColor
        {
            get
            {
                return
                    Managers.Runner.Config.Customization.RimMaterials.First(
                        m => m.RimColor == Managers.Runner.Config.Customization.Rims[_selectedRimNr].RimColor);
            }
        }
        /// <summary>
        /// The color filter shown by the color buttons. SwitchRim sets it from the rim, and the
        /// material buttons set it before calling UpdateColorButtons.
        /// </summary>
        private AppRunner.RimColorType _selectedRimColor;
        private int _selectedRimNr;

        private void Awake()
        {
            // Activated here and hidden again in Start, so these objects have been active once
            // before the first Show.
            InterfaceObject.SetActive(true);
            DraggablePanel.gameObject.SetActive(true);
            ScrollBar.gameObject.SetActive(true);
        }
        
        private void Start()
        {
            InterfaceObject.SetActive(false);
            RimColorsPanel.SetActive(false);
            PrefabTile.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            // Camera dragging is off during the transition and is turned back on only after a show
            // completes.
            CameraDragDetector.enabled = false;
            if (visible == false)
            {
                // Reverts the preview model to the equipped rim, so an unbought or unaccepted
                // choice does not stay on the car.
                SwitchRim(Car.Owned.RimsSetNr);
                UpdateColorButtons();
                RimColorsPanel.SetActive(false);
                Managers.AppMenu.MessageWindow.Hide();
                StartCoroutine(AcceptPanel.Show(false));
                StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
                // Clears the button's message so that a click during the hide reaches no handler.
                AcceptPanel.ButtonMessage.target = null;
                AcceptPanel.ButtonMessage.functionName = string.Empty;
                StopCoroutine("ShowMessageWindow");
                Managers.AppMenu.MessageWindow.Hide();
            }
            else
            {
                AcceptPanel.ButtonLabel.text = GameLocalization.Common.Buttons.Unlock;
                // Tiles exist only after Initialize; on later shows, their lock icons and the
                // marker are refreshed from the car's current data.
                if (IsInitialized)
                {
                    RefreshInitializedTiles();
                }
            }
            yield return StartCoroutine(base.Show(visible));
            if (visible)
            {
                CameraDragDetector.enabled = true;
                RimColorsPanel.SetActive(true);
                // SwitchRim sets the color to the equipped rim's color, and UpdateColorButtons
                // then filters the tiles to that color.
                SwitchRim(Car.Owned.RimsSetNr);
                UpdateColorButtons();
                StartCoroutine(AcceptPanel.Show(true));
            }
        }

        private SettingsDataItem GetRimsConfig(AppRunner.RimColorType rimType)
        {
            switch (rimType)
            {
                case AppRunner.RimColorType.Silver:
                    return Managers.Runner.Config.Settings.Costs.RimsSilver;
                case AppRunner.RimColorType.Black:
                    return Managers.Runner.Config.Settings.Costs.RimsBlack;
                case AppRunner.RimColorType.Chrome:
                    return Managers.Runner.Config.Settings.Costs.RimsChrome;
                case AppRunner.RimColorType.Gold:
                    return Managers.Runner.Config.Settings.Costs.RimsGolden;
            }
            // Any color not listed above gets a default cost entry.
            return new SettingsDataItem();
        }

        /// <summary>
        /// Main method that switches rim on a displayed model
        /// </summary>
        /// <param name="newRimNr"></param>
        private void SwitchRim(int newRimNr)
        {
            // Clears the old tile's highlight before moving the index, then highlights the new
            // tile and applies the rim and its material to the model.
            _tiles[_selectedRimNr].UpdateBackImage(BackDefault);
            _selectedRimNr = newRimNr;
            _selectedRimColor = SelectedRim.RimColor;
            _tiles[_selectedRimNr].UpdateBackImage(BackSelected);
            Car.Parts.Wheels.SetWheelSet(SelectedRim, SelectedRimColor.RimMaterial, Managers.AppMenu.GarageMenu.GarageCubemap);
        }

        /// <summary>
        /// This method updates all the components in Accept/Unlock/Cost panel
        /// </summary>
        private void UpdateAcceptPanelAfterSwitchingRim()
        {
            AcceptPanel.Button.isEnabled = true;
            // NGUI sends functionName to this object, so the button calls BtnAcceptChange for
            // owned rims and BtnAccept otherwise.
            AcceptPanel.ButtonMessage.target = gameObject;
            if (_ownedRims.Contains(_selectedRimNr))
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
                // Formats the price with thousands grouping; for example, 12500 coins gives "[@]
                // 12,500" in a culture that uses commas.
                AcceptPanel.CustomizationCost.text = string.Format("[@] {0:#,##0}", GetRimsConfig(SelectedRimColor.RimColor).Coins);
                AcceptPanel.CustomizationCost.gameObject.SetActive(true);
                AcceptPanel.AlreadyOwned.SetActive(false);
                // Too low a player level disables the button. Otherwise, a free-rim credit
                // replaces the price with the CostFree label followed by the remaining count in
                // parentheses.
                if (GetRimsConfig(SelectedRim.RimColor).RequiredLevel > Managers.Profiles.Player.PlayerLevel)
                {
                    AcceptPanel.Button.isEnabled = false;
                }
                else if (Managers.Profiles.Player.UnlockedFeatures.FreeRims > 0)
                {
                    AcceptPanel.CustomizationCost.text = GameLocalization.Common.Labels.CostFree + " (" + Managers.Profiles.Player.UnlockedFeatures.FreeRims + ")";
                }
            }
        }

        private void RefreshInitializedTiles()
        {
            _ownedRims = new List<int>();
            // Empty entries are skipped, so "0,3," gives 0 and 3; a non-numeric entry makes
            // int.Parse throw.
            foreach (var rimNrText in AppRunner.CarInfo.Owned.OwnedRims.Split(','))
            {
                if (string.IsNullOrEmpty(rimNrText)) continue;
                _ownedRims.Add(int.Parse(rimNrText));
            }
            foreach (var tile in _tiles)
            {
                // Locks every unowned tile and moves the marker to the equipped rim's tile.
                tile.LockedIcon.SetActive(!_ownedRims.Contains(tile.ColorNr));
                if (tile.ColorNr == AppRunner.CarInfo.Owned.RimsSetNr)
                {
                    CurrentTileIcon.parent = tile.transform;
                    CurrentTileIcon.localPosition = _currentLocalPos;
                }
            }
        }

        protected override void Initialize()
        {
            _ownedRims = new List<int>();
            foreach (var rimNrText in AppRunner.CarInfo.Owned.OwnedRims.Split(','))
            {
                if (string.IsNullOrEmpty(rimNrText)) continue;
                _ownedRims.Add(int.Parse(rimNrText));
            }

            // NGUI tile grid initiialization
            var tempClipRange = DraggablePanel.clipRange;
            // The clip region is one screen wide and centered half a width right of the panel,
            // while the panel moves half a width left, so the visible strip spans the screen. For
            // example, width 1024 gives clip center 512 and panel x -512.
            tempClipRange.x = ScreenFixedWidth / 2;
            tempClipRange.z = ScreenFixedWidth;
            DraggablePanel.clipRange = tempClipRange;
            var panelPosition = DraggablePanel.transform.localPosition;
            panelPosition.x = (ScreenFixedWidth / -2);
            DraggablePanel.transform.localPosition = panelPosition;
            var drag = DraggablePanel.GetComponent<UIDraggablePanel>();
            drag.ResetPosition();
            // The prefab is activated so that its clones start active; it is destroyed after
            // cloning.
            PrefabTile.SetActive(true);

            var gridRoot = Grid.transform;
            for (var i = 0; i < Managers.Runner.Config.Customization.Rims.Length; i++)
            {
                var instance = Instantiate(PrefabTile) as GameObject;
                instance.transform.parent = gridRoot;
                instance.name = "Item_" + i;
                // Sets a provisional x of cellWidth times the index; Grid.Reposition below lays
                // the tiles out again.
                instance.transform.localPosition = new Vector3(Grid.cellWidth * i, 0, 0);
                instance.transform.localScale = Vector3.one;
                var repaintTile = instance.GetComponent<CustomizationRepaintTile>();
                // The tile number equals the config index, which BtnRims and SwitchRim rely on.
                repaintTile.ColorNr = i;
                repaintTile.UpdateImage(Managers.Runner.Config.Customization.Rims[i].AtlasName);
                repaintTile.LockedIcon.SetActive(!_ownedRims.Contains(i));
                if (i == AppRunner.CarInfo.Owned.RimsSetNr)
                {
                    CurrentTileIcon.parent = instance.transform;
                    CurrentTileIcon.localPosition = _currentLocalPos;
                }
                // Tiles are added in config order, so _tiles[i] is the tile for rim i.
                _tiles.Add(repaintTile);
            }
            Destroy(PrefabTile);

            Grid.Reposition();
            drag.ResetPosition();
        }

        private void UpdateColorButtons()
        {
            // Widgets are marked non-static while tiles are shown, hidden and repositioned, and
            // static again at the end.
            DraggablePanel.widgetsAreStatic = false;
            SilverButton.UpdateBackImage(_selectedRimColor == AppRunner.RimColorType.Silver ? BackSelected : BackDefault);
            BlackButton.UpdateBackImage(_selectedRimColor == AppRunner.RimColorType.Black ? BackSelected : BackDefault);
            ChromeButton.UpdateBackImage(_selectedRimColor == AppRunner.RimColorType.Chrome ? BackSelected : BackDefault);
            GoldButton.UpdateBackImage(_selectedRimColor == AppRunner.RimColorType.Gold ? BackSelected : BackDefault);
            var colorPos = 0f;
            // switchedRimIndex is the first rim of the chosen color, and oldRimIndex is the last
            // rim of that color with the same Rim shape as the preview. colorPos is that rim's
            // place among the visible tiles.
            var switchedRimIndex = -1;
            var oldRimIndex = -1;
            var activeTiles = 0;
            for (var i = 0; i < Managers.Runner.Config.Customization.Rims.Length; i++)
            {
                if (Managers.Runner.Config.Customization.Rims[i].RimColor == _selectedRimColor)
                {
                    if (switchedRimIndex < 0)
                        switchedRimIndex = i;
                    if (Managers.Runner.Config.Customization.Rims[i].Rim == Managers.Runner.Config.Customization.Rims[_selectedRimNr].Rim)
                    {
                        oldRimIndex = i;
                        colorPos = activeTiles;
                    }
                    _tiles[i].gameObject.SetActive(true);
                    activeTiles++;
                }
                else
                {
                    _tiles[i].gameObject.SetActive(false);
                }
            }
            Grid.Reposition();
            var drag = DraggablePanel.GetComponent<UIDraggablePanel>();
            drag.ResetPosition();
            // Scrolls only when the visible tiles overflow the clip width. For example, 8 tiles of
            // 200 in a 1024-wide strip, with the match at position 3, gives 3/7, about 0.43.
            if (activeTiles*Grid.cellWidth > DraggablePanel.clipRange.z)
            {
                ScrollBar.value = colorPos/(activeTiles - 1);
            }
            // When found, oldRimIndex is never below the color's first index, so Max prefers the
            // same shape in the new color and otherwise falls back to the color's first rim.
            SwitchRim(Mathf.Max(switchedRimIndex, oldRimIndex));
            UpdateAcceptPanelAfterSwitchingRim();
            
            // Any pending message window is cancelled and hidden before the level check decides
            // whether to show the low-level warning again.
            StopCoroutine("ShowMessageWindow");
            Managers.AppMenu.MessageWindow.Hide();
            if (GetRimsConfig(SelectedRim.RimColor).RequiredLevel > Managers.Profiles.Player.PlayerLevel)
            {
                Managers.AppMenu.MessageWindow.Update(string.Format(GameLocalization.Garage.LowLevel, GetRimsConfig(SelectedRim.RimColor).RequiredLevel));
                StartCoroutine("ShowMessageWindow");
            }
            DraggablePanel.widgetsAreStatic = true;
        }

        private void PlaySound()
        {
            NGUITools.PlaySound(SuccessSound);
        }

        #region button clicked

        /// <summary>
        /// Receives the clicked tile object; objects without a tile component are ignored.
        /// </summary>
        private void BtnRims(GameObject button)
        {
            var tile = button.GetComponent<CustomizationRepaintTile>();
            if (tile != null)
            {
                SwitchRim(tile.ColorNr);
                UpdateAcceptPanelAfterSwitchingRim();
            }
        }
        
        /// <summary>
        /// Equips and records the rim, moves the marker and unlocks the tile. It then redraws the
        /// accept panel, which now takes the owned branch and re-enables the button.
        /// </summary>
        private void ProcessUnlocking()
        {
            DraggablePanel.widgetsAreStatic = false;
            Car.Owned.RimsSetNr = _selectedRimNr;
            Car.Owned.AddRim(_selectedRimNr);
            Managers.Profiles.Player.Statistics.Totals.ChangedRims++;
            _ownedRims.Add(_selectedRimNr);
            var tile = _tiles.FirstOrDefault(t=>t.ColorNr == _selectedRimNr);
            if (tile != null)
            {
                CurrentTileIcon.parent = tile.transform;
                CurrentTileIcon.localPosition = _currentLocalPos;
                tile.LockedIcon.SetActive(false);
            }
            UpdateAcceptPanelAfterSwitchingRim();
            // The sound is delayed by 0.3 s through Invoke by method name.
            Invoke("PlaySound", 0.3f);
            DraggablePanel.Refresh();
            DraggablePanel.widgetsAreStatic = true;
        }

        private void BtnAcceptChange()
        {
            // Updates the marker and lock state before leaving; the hide then reverts the preview
            // to the rim just equipped.
            var tile = _tiles.FirstOrDefault(t => t.ColorNr == _selectedRimNr);
            if (tile != null)
            {
                CurrentTileIcon.parent = tile.transform;
                CurrentTileIcon.localPosition = _currentLocalPos;
                tile.LockedIcon.SetActive(false);
            }
            Car.Owned.RimsSetNr = _selectedRimNr;
            ShowScene(SceneType.CarCustomization);
        }

        private void BtnAccept(GameObject button)
        {
            // Disabled at once so that repeated clicks cannot spend twice; ProcessUnlocking or
            // BtnWindowCancel enables it again.
            AcceptPanel.Button.isEnabled = false;
            // Choosing the rim that is already equipped just leaves the screen.
            if (Car.Owned.RimsSetNr != _selectedRimNr)
            {
                // Free credits are used before coins, and ActionSpend gets 0 in place of the coin
                // cost.
                if (Managers.Profiles.Player.UnlockedFeatures.FreeRims > 0)
                {
                    ProcessUnlocking();
                    Managers.Profiles.Player.UnlockedFeatures.FreeRims--;
                    Managers.Profiles.ActionSpend(0, 0, GetRimsConfig(SelectedRimColor.RimColor).Experience);
                    GoogleAnalytics.SendEvent(
                        "customization",
                        "rims",
                        "free",
                        0);
                    AppRunner.Achieve(
                        AppRunner.AchievementsTypes.CarCustomRims,
                        AppRunner.AchievementsTypes.PlayerLevel);
                }
                else if (GetRimsConfig(SelectedRimColor.RimColor).Coins <= Managers.Profiles.Player.OwnedCoins)
                {
                    // Unlocks for coins when owned coins cover the cost; an exactly equal amount
                    // qualifies.
                    ProcessUnlocking();
                    Managers.Profiles.ActionSpend(0, GetRimsConfig(SelectedRimColor.RimColor).Coins, GetRimsConfig(SelectedRimColor.RimColor).Experience);

                    GoogleAnalytics.SendEvent(
                        "customization",
                        "rims",
                        "unlock",
                        GetRimsConfig(SelectedRimColor.RimColor).Coins);

                    AppRunner.Achieve(
                        AppRunner.AchievementsTypes.CarCustomRims,
                        AppRunner.AchievementsTypes.PlayerLevel);

                    AppRunner.Rate(AppRunner.RatingSystemStarterType.CarCustomize);
                }
                else
                {
                    // The no-money window sends its Cancel and Store clicks to this object, where
                    // BtnWindowCancel and BtnWindowStore handle them.
                    AcceptPanel.NoMoneyWindow.Refresh(gameObject);
                    StartCoroutine(AcceptPanel.NoMoneyWindow.Show(true));
                    AcceptPanel.Button.isEnabled = false;
                }
            }
            else
            {
                ShowScene(SceneType.CarCustomization);
            }
        }

        private void BtnWindowCancel()
        {
            // Clears the window's targets before hiding it.
            AcceptPanel.NoMoneyWindow.Refresh(null);
            StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
            AcceptPanel.Button.isEnabled = true;
        }

        private void BtnWindowStore()
        {
            AcceptPanel.NoMoneyWindow.Refresh(null);
            StartCoroutine(AcceptPanel.NoMoneyWindow.Show(false));
            ShowScene(SceneType.StoreCoins);
        }

        private void BtnMaterialSilver(GameObject button)
        {
            // Picking the color already shown does nothing; otherwise UpdateColorButtons refilters
            // the tiles and switches the preview.
            if (_selectedRimColor == AppRunner.RimColorType.Silver) return;
            _selectedRimColor = AppRunner.RimColorType.Silver;
            UpdateColorButtons();
        }

        private void BtnMaterialBlack(GameObject button)
        {
            if (_selectedRimColor == AppRunner.RimColorType.Black) return;
            _selectedRimColor = AppRunner.RimColorType.Black;
            UpdateColorButtons();
        }

        private void BtnMaterialChrome(GameObject button)
        {
            if (_selectedRimColor == AppRunner.RimColorType.Chrome) return;
            _selectedRimColor = AppRunner.RimColorType.Chrome;
            UpdateColorButtons();
        }

        private void BtnMaterialGold(GameObject button)
        {
            if (_selectedRimColor == AppRunner.RimColorType.Gold) return;
            _selectedRimColor = AppRunner.RimColorType.Gold;
            UpdateColorButtons();
        }

        #endregion
    }
}
