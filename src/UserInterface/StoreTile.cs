/*
 * Fills and handles one purchase tile. UpdateTile either sets up a free tutorial tile worth 250,
 * or reads the purchase config at the given index, matches its SKU against the SKUs queried from
 * the store, and shows the amount, price, bonus and badge. _ready and _tutorialReady decide what a
 * tap does: grant the free tutorial reward, buy through the store for amount plus bonus, or play
 * an error sound.
 */
using Base;
using Management;
using OnePF;
using UnityEngine;

using System;
using System.Linq;

namespace UserInterface
{
    public class StoreTile : BaseBehaviour
    {
        public GameObject Tile;
        public Vector3 VisiblePosition;

        public UILabel TitleLabel;
        public UISprite TileBack;
        public UILabel ValueLabel;
        public UILabel AmountLabel;
        public UILabel BonusLabel;
        public UISprite BonusImage;

        public GameObject MostPopular;

        public UIWidget[] SpritesToDisable;

        /// <summary>
        /// Marks the tile used for the shop tutorial and is set in the inspector.
        /// </summary>
        public bool TutorialShop;

        /// <summary>
        /// True when a tap may buy or claim; false means the tile shows as unavailable.
        /// </summary>
        private bool _ready;

        /// <summary>
        /// Amount and bonus last shown as purchasable; a purchase or grant gives their sum.
        /// </summary>
        private int _amount;
        private int _bonus;

        public string SkuName;

        private bool _tutorialReady;

        public void UpdateTile(int position)
        {
            // A tutorial tile before the tutorial is done offers a free 250 with no bonus or
            // badge. SkuName is left unchanged here, and the tap handler reads it to pick stars or
            // coins.
            if (TutorialShop && !UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone)
            {
                _tutorialReady = true;
                _ready = true;

                _amount = 250;
                _bonus = 0;

                AmountLabel.text = string.Format("{0:#,##0}", _amount);
                ValueLabel.text = GameLocalization.Common.Buttons.Free;

                BonusLabel.gameObject.SetActive(false);
                BonusImage.gameObject.SetActive(false);

                MostPopular.SetActive(false);
            }
            else
            {
                // position indexes the configured purchase list, and a null entry yields no SKU
                // and zero amounts.
                var purchase = UserInterfaceHelper.Managers.Runner.Config.Settings.Purchases[position];

                SkuName = purchase != null ? purchase.SkuName : null;
                var amount = purchase != null ? purchase.Amount : 0;
                var bonus = purchase != null ? purchase.Bonus : 0;
                var mostPopular = purchase != null ? purchase.MostPopular : false;

                // For example, a bonus of 1500 shows "+1,500" with the localized bonus label on
                // the next line.
                BonusLabel.text = string.Format("+{0:#,##0}{1}{2}", bonus, Environment.NewLine, GameLocalization.Common.Labels.StoreBonus);
                BonusLabel.gameObject.SetActive(bonus > 0);
                BonusImage.gameObject.SetActive(bonus > 0);

                MostPopular.SetActive(mostPopular);

                var sku = AppStore.QueriedSkus.FirstOrDefault(s => s.Sku == SkuName);
                // The tile is unavailable if the store has not returned this SKU, the entry is
                // null, or the shop tutorial is pending and this is not the tutorial tile.
                if (sku == null || purchase == null || (!TutorialShop && !UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone))
                {
                    AmountLabel.text = "-";
                    ValueLabel.text = GameLocalization.Common.Buttons.NotAvailable;

                    _ready = false;

                    foreach (var spriteToDisable in SpritesToDisable)
                    {
                        spriteToDisable.color = new Color(0.3f, 0.3f, 0.3f);
                    }
                }
                else
                {
                    _amount = amount;
                    _bonus = bonus;

                    AmountLabel.text = string.Format("{0:#,##0}", amount);
                    // The price text comes from the store's SKU data.
                    ValueLabel.text = sku.Price;
                    _ready = true;

                    foreach (var spriteToDisable in SpritesToDisable)
                    {
                        spriteToDisable.color = Color.white;
                    }
                }

                // Unavailable tiles also hide the bonus and badge set above.
                if (!_ready)
                { 
                    BonusLabel.gameObject.SetActive(false);
                    BonusImage.gameObject.SetActive(false);

                    MostPopular.SetActive(false);
                }
            }
        }

        private void BtnBuyClick(GameObject button)
        {
            // The tutorial claim runs once: both flags are cleared, the tutorial is marked done
            // and the tile is greyed.
            if (_tutorialReady)
            {
                _tutorialReady = false;
                _ready = false;

                if (UserInterfaceHelper.Managers.AppMenu != null)
                {
                    UserInterfaceHelper.Managers.AppMenu.StoreStars.ShowTooltipBack();
                }

                UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone = true;

                var amount = _amount + _bonus;

                // The SKU name prefix picks the currency. Stars go to ActionEarn's first argument
                // and coins to the second; any other name grants nothing.
                if (SkuName.StartsWith("stars"))
                {
                    UserInterfaceHelper.Managers.Profiles.ActionEarn(amount, 0);
                }
                else if (SkuName.StartsWith("coins"))
                {
                    UserInterfaceHelper.Managers.Profiles.ActionEarn(0, amount);
                }

                AppRunner.Achieve(AppRunner.AchievementsTypes.TotalStars, AppRunner.AchievementsTypes.TotalCoins);

                foreach (var spriteToDisable in SpritesToDisable)
                {
                    spriteToDisable.color = new Color(0.3f, 0.3f, 0.3f);
                }
            }
            else if (_ready)
            {
                // The store purchase receives amount plus bonus, for example 1000 + 200 = 1200.
                AppStore.BuyItem(SkuName, _amount + _bonus);
            }
            else
            {
                NGUITools.PlaySound(UserInterfaceHelper.SoundError);
            }
        }
    }
}
