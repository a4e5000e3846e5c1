/*
 * Runs the store hub screen, whose three tiles lead to free offers, stars and coins. Showing parks
 * the tiles at x = 1000, runs the base show, then tweens them to -390, 0 and 390 over TilesSpeed,
 * staggered by Delay1 and Delay2. Hiding tweens them to -1000 before the base hide. Until the shop
 * tutorial is done, the listed sprites are greyed, the free-offers and coins buttons only play an
 * error sound, and a tutorial tooltip appears after the tiles land.
 */
using System.Collections;
using UnityEngine;

namespace UserInterface
{
    public class StoreHelper : UserInterfaceHelper
    {
        public GameObject TileFreeOffers;
        public GameObject TileStars;
        public GameObject TileCoins;

        public GameObject TooltipTutorialCar;
        public GameObject TooltipTutorialShop;

        /// <summary>
        /// Tween duration in seconds for each tile, with Delay1 and Delay2 offsetting the second
        /// and third tiles. The waits of TilesSpeed + Delay2 end with the third tile's tween as
        /// long as Delay2 is at least Delay1.
        /// </summary>
        public float TilesSpeed;
        public float Delay1;
        public float Delay2;

        /// <summary>
        /// Widgets dimmed to 0.3 grey while the shop tutorial is pending.
        /// </summary>
        public UIWidget[] SpritesToDisable;
          
        private void Start()
        {
            // The screen starts hidden, with both tutorial tooltips off.
            InterfaceObject.SetActive(false);

            TooltipTutorialShop.SetActive(false);
            TooltipTutorialCar.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                TileFreeOffers.transform.localPosition = new Vector3(1000.0f, 0.0f, 0.0f);
                TileStars.transform.localPosition = new Vector3(1000.0f, 0.0f, 0.0f);
                TileCoins.transform.localPosition = new Vector3(1000.0f, 0.0f, 0.0f);

                if (UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone)
                { 
                    foreach (var sprite in SpritesToDisable)
                    {
                        sprite.color = Color.white;
                    }
                }
                else
                {
                    foreach (var sprite in SpritesToDisable)
                    {
                        sprite.color = new Color(0.3f, 0.3f, 0.3f);
                    }
                }
            }
            else
            {
                // Tooltips are hidden before the tiles leave.
                TooltipTutorialShop.SetActive(false);
                TooltipTutorialCar.SetActive(false);

                var tw1 = TweenPosition.Begin(TileFreeOffers, TilesSpeed, new Vector3(-1000.0f, 0.0f, 0.0f));
                tw1.method = UITweener.Method.EaseIn;

                var tw2 = TweenPosition.Begin(TileStars, TilesSpeed, new Vector3(-1000.0f, 0.0f, 0.0f));
                tw2.method = UITweener.Method.EaseIn;
                tw2.delay = Delay1;

                var tw3 = TweenPosition.Begin(TileCoins, TilesSpeed, new Vector3(-1000.0f, 0.0f, 0.0f));
                tw3.method = UITweener.Method.EaseIn;
                tw3.delay = Delay2;
            
                tw1.Play(true);
                tw2.Play(true);
                tw3.Play(true);

                // For example, TilesSpeed 0.5 and Delay2 0.2 wait 0.7 s before the base hide.
                yield return new WaitForSeconds(TilesSpeed + Delay2);
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                var tw1 = TweenPosition.Begin(TileFreeOffers, TilesSpeed, new Vector3(-390.0f, 0.0f, 0.0f));
                tw1.method = UITweener.Method.EaseOut;

                var tw2 = TweenPosition.Begin(TileStars, TilesSpeed, new Vector3(0.0f, 0.0f, 0.0f));
                tw2.method = UITweener.Method.EaseOut;
                tw2.delay = Delay1;

                var tw3 = TweenPosition.Begin(TileCoins, TilesSpeed, new Vector3(390.0f, 0.0f, 0.0f));
                tw3.method = UITweener.Method.EaseOut;
                tw3.delay = Delay2;

                tw1.Play(true);
                tw2.Play(true);
                tw3.Play(true);

                yield return new WaitForSeconds(TilesSpeed + Delay2);

                // The shop tutorial tooltip comes first, and the car tutorial tooltip appears only
                // once the shop tutorial is done. No tooltip appears when both are done.
                if (!UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone)
                {
                    StartCoroutine(ShowTooltip(TooltipTutorialShop, 0.0f));
                }
                else if (!UserInterfaceHelper.Managers.Profiles.Player.TutorialCarDone)
                {
                    StartCoroutine(ShowTooltip(TooltipTutorialCar, 0.0f));
                }
            }
        }

        /// <summary>
        /// Free offers stay locked until the shop tutorial is done.
        /// </summary>
        private void BtnFreeOffersClick(GameObject button)
        {
            if (!UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone)
            {
                NGUITools.PlaySound(UserInterfaceHelper.SoundError);
            }
            else
            {
                ShowScene(UserInterfaceHelper.SceneType.StoreFreeOffers);
            }
        }

        /// <summary>
        /// Stars always open, since the stars page carries the shop tutorial tooltip.
        /// </summary>
        private void BtnStarsClick(GameObject button)
        {
            ShowScene(UserInterfaceHelper.SceneType.StoreStars);
        }

        private void BtnCoinsClick(GameObject button)
        {
            if (!UserInterfaceHelper.Managers.Profiles.Player.TutorialShopDone)
            {
                NGUITools.PlaySound(UserInterfaceHelper.SoundError);
            }
            else
            {
                ShowScene(UserInterfaceHelper.SceneType.StoreCoins);
            }
        }
    }
}
