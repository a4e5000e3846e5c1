/*
 * Drives the free-offers store screen, with four tiles for an offer wall, a rewarded video, a
 * Facebook like and a Google +1. Show sets each tile's look, parks the tiles off-screen to the
 * right, runs the base show, then slides them in with staggered tweens; hiding slides them out to
 * the left first. The like and +1 buttons record a pending check in the player profile and in
 * flags here, and OnApplicationPause grants the reward on resume. A tile's SetActive changes only
 * its colour and label. IsVisible is written both by the ad availability check and by each slide
 * tween.
 */
using System.Collections;
using UnityEngine;

using Base;
using Management;
using Plugins.Google.Analytics;

namespace UserInterface
{
    public class StoreFreeOffersHelper : UserInterfaceHelper
    {
        public FreeOfferTile TapJoyWall;
        public FreeOfferTile AdColonyVideo;
        public FreeOfferTile FacebookLike;
        public FreeOfferTile GooglePlusOne;

        /// <summary>
        /// Set when this screen sends the player off to like or +1. They live only in memory, so
        /// both this flag and the saved profile flag must be set for the resume check to run.
        /// </summary>
        private bool _checkFacebookOnEnabled;
        private bool _checkPlusOneOnEnabled;

        private void Start()
        {
            // The screen starts hidden and appears only through Show.
            InterfaceObject.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            // Before showing, refreshes the ad tiles, sets the social tiles' look, writes the
            // reward amounts from config and parks the tiles so the slide-in starts from the
            // right.
            if (visible)
            {
                RefreshAdsAvailability();

                FacebookLike.SetActive(Application.internetReachability != NetworkReachability.NotReachable && AppFacebooks.LoggedIn);
                GooglePlusOne.SetActive(Application.internetReachability != NetworkReachability.NotReachable && GameVariables.Market == GameVariables.MarketType.GooglePlay);

                AdColonyVideo.CurrencyLabel.text = UserInterfaceHelper.Managers.Runner.Config.Settings.Advertising.VideoReward.ToString();
                FacebookLike.CurrencyLabel.text = UserInterfaceHelper.Managers.Runner.Config.Settings.Facebook.LikeReward.ToString();
                GooglePlusOne.CurrencyLabel.text = UserInterfaceHelper.Managers.Runner.Config.Settings.Economy.GooglePlusOneReward.ToString();

                Reset();
            }
            else
            {
                // On hide, waits for the slide-out (0.7 or 0.8 s) before the base hide.
                yield return new WaitForSeconds(Animate(false));
            }

            // The base show or hide runs as a nested coroutine, and this one resumes only once it
            // finishes.
            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                // After the base show, each tile's look is applied again; the ad tiles use the
                // availability stored by RefreshAdsAvailability.
                TapJoyWall.SetActive(TapJoyWall.IsVisible);
                AdColonyVideo.SetActive(AdColonyVideo.IsVisible);                
                FacebookLike.SetActive(Application.internetReachability != NetworkReachability.NotReachable && AppFacebooks.LoggedIn);
                GooglePlusOne.SetActive(Application.internetReachability != NetworkReachability.NotReachable && GameVariables.Market == GameVariables.MarketType.GooglePlay);

                yield return new WaitForSeconds(Animate(true));
            }
        }

        /// <summary>
        /// Moves all four tiles to x = 1000 at their visible height, the start point for the
        /// slide-in.
        /// </summary>
        public void Reset()
        {
            TapJoyWall.Holder.transform.localPosition = new Vector3(1000, TapJoyWall.VisiblePosition.y, TapJoyWall.VisiblePosition.z);
            AdColonyVideo.Holder.transform.localPosition = new Vector3(1000, AdColonyVideo.VisiblePosition.y, AdColonyVideo.VisiblePosition.z);
            FacebookLike.Holder.transform.localPosition = new Vector3(1000, FacebookLike.VisiblePosition.y, FacebookLike.VisiblePosition.z);
            GooglePlusOne.Holder.transform.localPosition = new Vector3(1000, GooglePlusOne.VisiblePosition.y, GooglePlusOne.VisiblePosition.z);
        }

        /// <summary>
        /// On resume (pauseStatus false), settles the pending social rewards started by the like or
        /// +1 buttons.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            { 
                return;
            }

            // The like is verified through CheckForLike. The callback clears both pending flags
            // whatever the answer, so a not-liked result is not rechecked on later resumes.
            if (_checkFacebookOnEnabled && UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeCheck)
            {
                AppFacebooks.CheckForLike(delegate(bool liked) 
                {   
                    _checkFacebookOnEnabled = false; 
                    UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeCheck = false;

                    if (liked)
                    {
                        UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeDone = true;

                        UserInterfaceHelper.Managers.Profiles.ActionEarn(0, UserInterfaceHelper.Managers.Runner.Config.Settings.Facebook.LikeReward);

                        AppRunner.Achieve(AppRunner.AchievementsTypes.FacebookLike);
                        AppRunner.Rate(AppRunner.RatingSystemStarterType.FacebookLike);

                        GoogleAnalytics.SendEvent("social", "facebook", "like", 1);
                    }
                });
            }

            // The +1 is not verified: returning to the app after the +1 button is enough to mark
            // it done and grant the reward through ActionEarn's second argument.
            if (_checkPlusOneOnEnabled && UserInterfaceHelper.Managers.Profiles.Player.GooglePlusOneCheck)
            {
                _checkPlusOneOnEnabled = false;               
                UserInterfaceHelper.Managers.Profiles.Player.GooglePlusOneCheck = false;
                UserInterfaceHelper.Managers.Profiles.Player.GooglePlusOneDone = true;

                UserInterfaceHelper.Managers.Profiles.ActionEarn(0, UserInterfaceHelper.Managers.Runner.Config.Settings.Economy.GooglePlusOneReward);
            }
        }

        /// <summary>
        /// Stores each ad tile's availability in IsVisible and greys or lights the tile to match.
        /// </summary>
        private void RefreshAdsAvailability()
        {
            TapJoyWall.IsVisible = AppAdvertisement.IsAvailable(AppAdvertisement.AdType.OfferWall);
            TapJoyWall.SetActive(TapJoyWall.IsVisible);

            AdColonyVideo.IsVisible = AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.None);
            AdColonyVideo.SetActive(AdColonyVideo.IsVisible);            
        }

        /// <summary>
        /// Returns how long the caller should wait: 0.8 s when the last tile animates (0.3 s delay
        /// + 0.5 s tween), 0.1 s less otherwise.
        /// </summary>
        private float Animate(bool visible)
        {
            // Tiles start 0.1 s apart, and each tween lasts 0.5 s.
            Animate(TapJoyWall, visible, 0.0f);
            Animate(AdColonyVideo, visible, 0.1f);
            Animate(FacebookLike, visible, 0.2f);

            var time = 0.8f;

            // The last tile slides in only on Google Play and only until the reward has been
            // earned; on hide it slides out only if it is showing.
            if (visible && !UserInterfaceHelper.Managers.Profiles.Player.GooglePlusOneDone && GameVariables.Market == GameVariables.MarketType.GooglePlay)
            {
                Animate(GooglePlusOne, true, 0.3f);
            }
            else if (!visible && GooglePlusOne.IsVisible)
            {
                Animate(GooglePlusOne, false, 0.3f);
            }
            else
            {
                // Without the last tile, the third tile ends at 0.2 + 0.5 = 0.7 s.
                time -= 0.1f;
            }

            return time;
        }

        private void Animate(FreeOfferTile tile, bool visible, float delay)
        {
            // Shown tiles tween to their design position and hidden ones to x = -1000, so a tile
            // leaves to the left after entering from the right.
            var endPosition = visible ? tile.VisiblePosition : new Vector3(-1000, tile.VisiblePosition.y, tile.VisiblePosition.z);

            var tween = TweenPosition.Begin(tile.Holder, 0.5f, endPosition);
            tween.method = UITweener.Method.EaseOut;
            tween.delay = delay;
            tween.Play(true);

            // IsVisible changes when the tween starts, not when it ends.
            tile.IsVisible = visible;
        }

        /// <summary>
        /// Opens the offer wall only when the ad service reports one available; otherwise the tap
        /// does nothing.
        /// </summary>
        private void BtnTapJoyWall()
        {
            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.OfferWall))
            {
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.OfferWall);
            }
        }

        private void BtnTapJoyFullScreen()
        {
            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Fullscreen))
            {
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Fullscreen);
            }
        }

        /// <summary>
        /// Greys the video tile and opens the ad; BlockVideoButton rechecks the tile one second
        /// later.
        /// </summary>
        private void BtnAdColonyVideo()
        {
            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.None))
            {
                StartCoroutine(BlockVideoButton());
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.None);
            }
        }

        /// <summary>
        /// After one second, RefreshAdsAvailability lights the tile again if another video is
        /// available.
        /// </summary>
        private IEnumerator BlockVideoButton()
        {
            AdColonyVideo.IsVisible = false;
            AdColonyVideo.SetActive(false);

            yield return new WaitForSeconds(1.0f);

            RefreshAdsAvailability();
        }

        private void BtnFacebookLike()
        {
            // Acts only when online and logged in to Facebook.
            if (Application.internetReachability == NetworkReachability.NotReachable || !AppFacebooks.LoggedIn)
            {
                return;
            }

            // The like is offered only if it has not yet been rewarded and the profile records a
            // Facebook login.
            if (!UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeDone && UserInterfaceHelper.Managers.Profiles.Player.FacebookLoginDone)
            {
                // An existing like is rewarded at once. Otherwise the pending check is saved and
                // the page opened, and the reward waits for OnApplicationPause on return.
                AppFacebooks.CheckForLike(delegate(bool alreadyLiked)
                {   
                    FacebookLike.SetActive(false);

                    if (alreadyLiked)
                    {
                        UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeDone = true;
                        UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeCheck = false;

                        UserInterfaceHelper.Managers.Profiles.ActionEarn(0, UserInterfaceHelper.Managers.Runner.Config.Settings.Facebook.LikeReward);

                        AppRunner.Achieve(AppRunner.AchievementsTypes.FacebookLike);
                        AppRunner.Rate(AppRunner.RatingSystemStarterType.FacebookLike);

                        GoogleAnalytics.SendEvent("social", "facebook", "liked_already", 1);
                    }
                    else
                    {
                        _checkFacebookOnEnabled = true;                        
                        UserInterfaceHelper.Managers.Profiles.Player.FacebookLikeCheck = true;                        
                        // Save(true) persists the pending check before the player leaves the app
                        // for the like page.
                        UserInterfaceHelper.Managers.Profiles.Save(true);

                        AppFacebooks.ShowPageToLike();
                    }
                });       
            }
        }

        private void BtnGooglePlus()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            // Marks the +1 as pending, saves, logs and opens the rating page. The reward comes on
            // resume through OnApplicationPause.
            if (!UserInterfaceHelper.Managers.Profiles.Player.GooglePlusOneDone)
            {
                GooglePlusOne.SetActive(false);
                _checkPlusOneOnEnabled = true;
                UserInterfaceHelper.Managers.Profiles.Player.GooglePlusOneCheck = true;
                UserInterfaceHelper.Managers.Profiles.Save(true);

                GoogleAnalytics.SendEvent("social", "google", "plus_one_fr", 1);

                Plugins.Google.Android.GoogleAndroid.Rate();
            }
        }
    }

    /// <summary>
    /// Inspector-configured tile. Holder is the object that slides, and VisiblePosition is its
    /// on-screen local position.
    /// </summary>
    [System.Serializable]
    public class FreeOfferTile
    {         
        public GameObject Holder;
        public Vector3 VisiblePosition;
        public UILabel ButtonLabel;
        public UILabel CurrencyLabel;
        public UIWidget[] TileParts;

        /// <summary>
        /// Hidden from the inspector and set at runtime by the availability checks and the slide
        /// tweens.
        /// </summary>
        [HideInInspector]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Changes only the look: white parts and a free label when active, dark grey (0.3) and a
        /// not-available label otherwise. It enables or disables no object.
        /// </summary>
        public void SetActive(bool active) 
        {
            var color = active ? Color.white : new Color(0.3f, 0.3f, 0.3f);

            foreach (var part in TileParts)
            {
                part.color = color;
            }

            ButtonLabel.text = active ? GameLocalization.Common.Buttons.Free : GameLocalization.Common.Buttons.NotAvailable;
        }
    }
}
