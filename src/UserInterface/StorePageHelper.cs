/*
 * Runs one store page of six purchase tiles, chosen by StoreType. On show it parks the tiles
 * off-screen, runs the base show, fills the tiles from purchase config entries 0–5 for coins or
 * 6–11 for stars, then slides them in. On hide it slides them out first. On the stars page a
 * shop-tutorial tooltip appears after the tiles land, and ShowTooltipBack, called by a tile's
 * tutorial claim, swaps it for the back tooltip.
 */
using System.Collections;
using UnityEngine;

namespace UserInterface
{
    public class StorePageHelper : UserInterfaceHelper
    {
        public enum StorePageType
        {
            FreeOffers,
            Stars,
            Coins
        }

        public StorePageType StoreType;
        public StorePage Tiles;
        public GameObject TooltipTutorialShop;
        public GameObject TooltipTutorialShopBack;
        public GameObject BestValue;

        private void Start()
        {
            InterfaceObject.SetActive(false);

            // The tooltips are optional, and the page touches them only when both are assigned.
            if (TooltipTutorialShop != null && TooltipTutorialShopBack != null)
            {
                TooltipTutorialShop.SetActive(false);
                TooltipTutorialShopBack.SetActive(false);
            }
        }

        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                // The best-value marker appears only after the shop tutorial.
                BestValue.SetActive(UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone);
                Tiles.Reset();
            }
            else
            {
                if (TooltipTutorialShop != null && TooltipTutorialShopBack != null)
                {
                    TooltipTutorialShop.SetActive(false);
                    TooltipTutorialShopBack.SetActive(false);
                }

                // Waits the one second that StorePage.Show returns before the base hide.
                yield return new WaitForSeconds(Tiles.Show(false));
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                // Coins use purchase entries 0–5 and stars use 6–11. A free-offers page leaves its
                // tiles unfilled.
                if (StoreType == StorePageType.Coins)
                {
                    Tiles.Tile1.UpdateTile(0);
                    Tiles.Tile2.UpdateTile(1);
                    Tiles.Tile3.UpdateTile(2);
                    Tiles.Tile4.UpdateTile(3);
                    Tiles.Tile5.UpdateTile(4);
                    Tiles.Tile6.UpdateTile(5);
                }
                else if (StoreType == StorePageType.Stars)
                {
                    Tiles.Tile1.UpdateTile(6);
                    Tiles.Tile2.UpdateTile(7);
                    Tiles.Tile3.UpdateTile(8);
                    Tiles.Tile4.UpdateTile(9);
                    Tiles.Tile5.UpdateTile(10);
                    Tiles.Tile6.UpdateTile(11);
                }

                yield return new WaitForSeconds(Tiles.Show(true));

                // Only the stars page shows the tutorial tooltip, and only before the shop
                // tutorial is done.
                if (StoreType == StorePageType.Stars && TooltipTutorialShop != null && !UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone)
                {
                    StartCoroutine(ShowTooltip(TooltipTutorialShop, 0.0f));
                }
            }
        }

        /// <summary>
        /// Called from StoreTile's tutorial claim. It hides the first tooltip and, on the stars
        /// page, shows the back tooltip.
        /// </summary>
        public void ShowTooltipBack()
        {
            if (TooltipTutorialShop != null)
            {
                TooltipTutorialShop.SetActive(false);
            }

            if (StoreType == StorePageType.Stars && TooltipTutorialShopBack != null)
            {
                StartCoroutine(ShowTooltip(TooltipTutorialShopBack, 0.0f));
            }
        }
    }

    /// <summary>
    /// Groups the six tiles of a page so they slide together.
    /// </summary>
    [System.Serializable]
    public class StorePage
    {
        public StoreTile Tile1;
        public StoreTile Tile2;
        public StoreTile Tile3;
        public StoreTile Tile4;
        public StoreTile Tile5;
        public StoreTile Tile6;

        /// <summary>
        /// Tiles start 0.1 s apart and each moves for 0.5 s, so the last ends at 0.5 + 0.5 = 1.0 s,
        /// the fixed wait returned.
        /// </summary>
        public float Show(bool visible)
        {
            Animate(Tile1, visible, 0.0f);
            Animate(Tile2, visible, 0.1f);
            Animate(Tile3, visible, 0.2f);
            Animate(Tile4, visible, 0.3f);
            Animate(Tile5, visible, 0.4f);
            Animate(Tile6, visible, 0.5f);

            return 1.0f;
        }

        /// <summary>
        /// Parks each tile at x = 1000 at its visible height, so the next show slides in from the
        /// right.
        /// </summary>
        public void Reset()
        {
            Tile1.gameObject.transform.localPosition = new Vector3(1000, Tile1.VisiblePosition.y, Tile1.VisiblePosition.z);
            Tile2.gameObject.transform.localPosition = new Vector3(1000, Tile2.VisiblePosition.y, Tile2.VisiblePosition.z);
            Tile3.gameObject.transform.localPosition = new Vector3(1000, Tile3.VisiblePosition.y, Tile3.VisiblePosition.z);
            Tile4.gameObject.transform.localPosition = new Vector3(1000, Tile4.VisiblePosition.y, Tile4.VisiblePosition.z);
            Tile5.gameObject.transform.localPosition = new Vector3(1000, Tile5.VisiblePosition.y, Tile5.VisiblePosition.z);
            Tile6.gameObject.transform.localPosition = new Vector3(1000, Tile6.VisiblePosition.y, Tile6.VisiblePosition.z);
        }

        private void Animate(StoreTile tile, bool visible, float delay)
        {
            // The hide target is x = -1000, so tiles leave to the left; the tween eases out both
            // ways.
            var endPosition = visible ? tile.VisiblePosition : new Vector3(-1000, tile.VisiblePosition.y, tile.VisiblePosition.z);

            var tween = TweenPosition.Begin(tile.gameObject, 0.5f, endPosition);
            tween.method = UITweener.Method.EaseOut;
            tween.delay = delay;
            tween.Play(true);
        }
    }
}
