/*
 * Routes banner, offer wall, fullscreen and video ad requests from the game to per-network wrapper
 * components. It picks among them by server-set priority and by round-robin counters. Initialize
 * must run first: it matches each wrapper to its network settings, builds one ordered list of
 * wrapper indices per ad type, and starts each listed network's SDK once. The static IsAvailable,
 * ShowAd and HideAd calls forward to the instance kept by Awake. The availability checks move the
 * same counters the show methods read, so calling IsAvailable just before ShowAd makes the show
 * land on the wrapper that reported ready. Calls into wrappers are bracketed by a marker file; a
 * marker still present on a later check means that call never returned, and the network is then
 * excluded for that ad type through the player's profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Plugins.Google.Analytics;
using Profiles;
using UnityEngine;
using UserInterface;

namespace Management
{
    /// <summary>
    /// Bridge class between the game and advertisement layers (plugin). 
    /// </summary>
	public class  AppAdvertisement : BaseBehaviour 
    {
        /// <summary>
        /// These values 0 to 3 are cast to byte and used as the ad-type key in marker file names
        /// and profile entries, for example Banner is 3; the value 255 is used in the same place
        /// for SDK initialization.
        /// </summary>
        public enum AdType 
        { 
            OfferWall, 
            Fullscreen,
            Video, 
            Banner 
        }

	    /// <summary>
	    /// Ad-Network Provider Type.
	    /// </summary>
	    public enum AdNetworkType
	    {
	        /// <summary>
	        /// These numbers are cast to byte as the network key in marker file names and profile
	        /// entries, so changing a value changes which markers and profile entries match that
	        /// network.
	        /// </summary>
	        TapJoy = 1,
            AdColony = 2,
            Vungle = 3,
            Applifier = 4,
            Chartboost = 5,
            SponsorPay = 6,
            AdBuddiz = 7,
            AdMob = 8
	    }

        /// <summary>
        /// Type of the video.
        /// </summary>
        public enum VideoType 
        { 
            /// <summary>
            /// Forwarded unchanged to the wrappers' video availability and show calls.
            /// </summary>
            None, 
            Refuel, 
            Repair 
        }
       
        /// <summary>
        /// Private instance, do not change it.
        /// </summary>
        private static AppAdvertisement _instance;

        /// <summary>
        /// Flag that controls whetehr ads are initialized or not.
        /// </summary>
        private bool _initialized;
       
        /// <summary>
        /// A wrapper's position in this list becomes its Number during Initialize, and the per-type
        /// lists below store those positions, so the order must not change after Initialize.
        /// </summary>
        public List<Advertisement.AdvertisementWrapper> Wrappers = new List<Advertisement.AdvertisementWrapper>();

        /// <summary>
        /// Lists with the wrappers available in the project, needed to control the order and display.
        /// </summary>
		readonly List<byte> _offerWallWrappers = new List<byte>(), _fullscreenWrappers = new List<byte>(),  _videoWrappers = new List<byte>(), _bannerWrappers = new List<byte>();
        /// <summary>
        /// Each counter is taken modulo its list's size to rotate through wrappers; the
        /// IsXAvailable checks also move these counters.
        /// </summary>
        private int _bannerShows = 0;
        private int _offerWallShows = 0;
        private int _fullscreenShows = 0;
        private int _videoShows = 0;

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            // Only the first instance to wake is stored, and every static method works on that
            // one.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public static AppAdvertisement GetInstance()
        {
            return _instance;
        }

	    /// <summary>
        /// Determines whether the specified type is available.
        /// </summary>
        /// <returns><c>true</c> if the specified type is available; otherwise, <c>false</c>.</returns>
        /// <param name="type">Type.</param>
        public static bool IsAvailable(AdType type)
        {
            return IsAvailable(type, VideoType.None);
        }

        /// <summary>
        /// Determines whether the specified type is available.
        /// </summary>
        /// <returns><c>true</c> if the specified type is available; otherwise, <c>false</c>.</returns>
        /// <param name="type">Type.</param>
		public static bool IsAvailable(AdType type, VideoType video)
        {
            switch (type)
            {
                case AdType.Banner:
					return _instance.IsBannerAvailable();
                case AdType.OfferWall:
					return _instance.IsOfferWallAvailable();
                case AdType.Fullscreen:
					return _instance.IsFullscreenAvailable();
                case AdType.Video:
					return _instance.IsVideoAvailable(video);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Shows an ad of the specified type.
        /// </summary>
        /// <param name="type">Type.</param>
        public static void ShowAd(AdType type)
        {
            ShowAd(type, VideoType.None);
        }

        /// <summary>
        /// Shows an ad of the specified type.
        /// </summary>
        /// <param name="type">Type.</param>
        public static void ShowAd(AdType type, VideoType video)
        {
            switch (type)
            {
                case AdType.Banner:
					_instance.ShowBanner();
                    break;
                case AdType.OfferWall:
					_instance.ShowOfferWall();
                    break;
                case AdType.Fullscreen:
					_instance.ShowFullscreen();
                    break;
                case AdType.Video:
					_instance.ShowVideo(video);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Forwards sceneAfter to the chosen wrapper's ShowFullscreen; the ShowAd path passes null
        /// instead.
        /// </summary>
        public static void ShowFullscreenAd(UserInterfaceHelper.SceneType sceneAfter)
        {
			_instance.ShowFullscreen(sceneAfter);
        }

		/// <summary>
		/// Only banners can be hidden; any other type is ignored.
		/// </summary>
		public static void HideAd(AdType type)
		{
			if (type == AdType.Banner)
			{
				_instance.HideBanner();
			}
		}

        /// <summary>
        /// This method initialize the ad-manager in order to configure which ads are activated,
        /// according to server's settings, and also prepare lists for fast play them.
        /// </summary>
        public void Initialize(SettingsAdvertising config, int gameSession)
        {
			// Skips only when both this instance and the runner report ads as initialized, so a
			// reset runner flag makes the lists get rebuilt and the SDKs get started again.
			if (_initialized && UserInterfaceHelper.Managers.Runner.AdsInitialized)
			{
				return;
			}

            // Clearing first keeps repeated Initialize calls from appending duplicate indices.
            _bannerWrappers.Clear(); 
            _offerWallWrappers.Clear();
            _fullscreenWrappers.Clear();
            _videoWrappers.Clear();
           
            for (int i = 0; i < Wrappers.Count; i++)
            {
                var wrapper = Wrappers[i];

                // A wrapper whose network has no entry in the server settings gets null here and
                // is deactivated below.
                SettingsAdNetwork ad = config.AdNetworks.FirstOrDefault(n => n.AdNetwork == wrapper.AdNetwork);

                // On the Amazon market SponsorPay is treated as unconfigured whatever the settings
                // say.
                if (GameVariables.Market == GameVariables.MarketType.Amazon && wrapper.AdNetwork == AdNetworkType.SponsorPay)
                {
                    ad = null;
                }

                // The four per-type priorities must add up to more than zero for the wrapper to be
                // switched on; if all four are 0 its object is deactivated and it is marked
                // Disabled.
                if (ad != null && (ad.OfferWall + ad.Fullscreen + ad.Video + ad.Banner  > 0))
			    {	
					// The server's Disabled flag is copied too, so a wrapper can be active as an
					// object yet left out of every list below.
					wrapper.Disabled = ad.Disabled;
					wrapper.Banner = ad.Banner;
					wrapper.OfferWall = ad.OfferWall;
					wrapper.Fullscreen = ad.Fullscreen;
					wrapper.Video = ad.Video;

                    wrapper.gameObject.SetActive(true);
			    }
			    else
			    {
					wrapper.gameObject.SetActive(false);
					wrapper.Disabled = true;
			    }

                // Fix the number of the wrapper according to position
                wrapper.Number = (byte)i;
            }

            // Create banners list, ordered by ad-network
            foreach (var wrapper in Wrappers.Where(w => !w.Disabled && w.Banner > 0).OrderBy(w => w.Banner))
            {
                // Each per-type value is a priority: lower positive values come first and 0 leaves
                // the wrapper out. For example AdMob Banner=1 and Vungle Banner=2 give a banner
                // list of AdMob's index followed by Vungle's; CheckAdNetwork then drops any
                // network excluded for banners.
                if (CheckAdNetwork((byte)wrapper.AdNetwork, (byte)AdType.Banner))
                {
                    _bannerWrappers.Add(wrapper.Number);
                }
            }

            // Create offer wall list, ordered by ad-network
            foreach (var wrapper in Wrappers.Where(w => !w.Disabled && w.OfferWall > 0).OrderBy(w => w.OfferWall))
            {
                if (CheckAdNetwork((byte)wrapper.AdNetwork, (byte)AdType.OfferWall))
                {
                    _offerWallWrappers.Add(wrapper.Number);
                }
            }

            // Fullscreen wrappers are listed only once the session count reaches
            // ServeAdsFromSession; before that the list is empty and fullscreen shows do nothing.
            if (gameSession >= config.ServeAdsFromSession)
            {
                // Create fullscreen list, ordered by ad-network
                foreach (var wrapper in Wrappers.Where(w => !w.Disabled && w.Fullscreen > 0).OrderBy(w => w.Fullscreen))
                {
                    if (CheckAdNetwork((byte)wrapper.AdNetwork, (byte)AdType.Fullscreen))
                    {
                        _fullscreenWrappers.Add(wrapper.Number);
                    }
                }
            }

            // Create videoads list, ordered by ad-network
            foreach (var wrapper in Wrappers.Where(w => !w.Disabled && w.Video > 0).OrderBy(w => w.Video))
            {
                if (CheckAdNetwork((byte)wrapper.AdNetwork, (byte)AdType.Video))
                {
                    _videoWrappers.Add(wrapper.Number);
                }
            }

			// SDKs are started only while the runner flag is unset and a connection exists;
			// offline, the lists are still built, and because the flag stays false a later
			// Initialize call rebuilds them and tries again.
			if (!UserInterfaceHelper.Managers.Runner.AdsInitialized && Application.internetReachability != NetworkReachability.NotReachable)
			{
			   	// A wrapper that appears in several lists is started only once, because
			   	// InitializeWrapper skips wrappers already marked IsInitialized.
			   	InitializeWrapper(_bannerWrappers); 
			    InitializeWrapper(_offerWallWrappers);
			    InitializeWrapper(_fullscreenWrappers);
			    InitializeWrapper(_videoWrappers);
                UserInterfaceHelper.Managers.Runner.AdsInitialized = true;
			}
            
            _initialized = true;
        }
		
        /// <summary>
        /// Starts each listed wrapper's SDK under the marker-file scheme with type 255. Wrappers
        /// that are already started, or that CheckAdNetwork excludes for initialization, are
        /// skipped.
        /// </summary>
        private void InitializeWrapper(IEnumerable<byte> myWrappers)
        {     			
			foreach(var i in myWrappers)
			{
				if (Wrappers[i].IsInitialized || !CheckAdNetwork((byte)Wrappers[i].AdNetwork, 255))
					continue;
				
				// The marker exists while Initialize runs. If Initialize throws, the catch records
				// the network as disabled for initialization and sends an analytics event. If the
				// process dies inside Initialize, the marker survives and CheckAdNetwork excludes
				// the network on the next try.
				try
				{
					CreateCheckFile((byte)Wrappers[i].AdNetwork, 255);                    
					Wrappers[i].Initialize();
					Wrappers[i].IsInitialized = true;
                    UpdateAdCheck((byte)Wrappers[i].AdNetwork, 255, true);
				}
				catch(Exception)
				{
					Wrappers[i].IsInitialized = false;
                    UpdateAdCheck((byte)Wrappers[i].AdNetwork, 255, false);
                    GoogleAnalytics.SendEvent("AdErrors", "Initialization", Wrappers[i].AdNetwork.ToString(), 0L);
				}

			}
        }

        /// <summary>
        /// Returns false when the network is excluded for this type, either by a disabled profile
        /// entry or by a marker left from an earlier wrapper call that never returned. In the
        /// marker case it sends an analytics error, replaces the profile entries for that network
        /// and type with a new one that does not set Enabled, and deletes the marker.
        /// </summary>
        private bool CheckAdNetwork(byte network, byte type)
        {
            if (UserInterfaceHelper.Managers.Profiles.Player.Ads.Exists(a => !a.Enabled && a.AdNetwork == network && a.AdType == type))
            {
                return false;
            }          
            
            // For example AdMob (8) with banners (3) gives "a_8_3", and AdMob initialization gives
            // "a_8_255".
            string checkFile = GameVariables.ProfileFolder + String.Format("a_{0}_{1}", network, type);
            if (File.Exists(checkFile))
            {
                GoogleAnalytics.SendEvent("AdErrors", type == 255 ? "Initialization" : ((AdType)type).ToString(), ((AdNetworkType)network).ToString(), 0L);
                UserInterfaceHelper.Managers.Profiles.Player.Ads.RemoveAll(a => a.AdNetwork == network && a.AdType == type);
                UserInterfaceHelper.Managers.Profiles.Player.Ads.Add(new ProfileAds() { AdNetwork = network, AdType = type, Created = DateTime.Now });
                File.Delete(checkFile);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Creates an empty marker before a wrapper call; the using closes the file at once. Any
        /// error is ignored, so the wrapper call goes ahead even without a marker.
        /// </summary>
        private void CreateCheckFile(byte network, byte type)
        {
            try
            {
                string checkFile = GameVariables.ProfileFolder + String.Format("a_{0}_{1}", network, type);
                using (File.Create(checkFile))
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs after a wrapper call returns. It deletes the marker and sends an analytics error
        /// only when adEnabled is false. It then leaves exactly one profile entry for this network
        /// and type, with Enabled set to adEnabled. Any exception is ignored.
        /// </summary>
        private void UpdateAdCheck(byte network, byte type, bool adEnabled)
        {
            try
            {
                string checkFile = GameVariables.ProfileFolder + String.Format("a_{0}_{1}", network, type);
                if (File.Exists(checkFile))
                {
                    File.Delete(checkFile);
                }

                if (!adEnabled)
                {
                    GoogleAnalytics.SendEvent("AdErrors", type == 255 ? "Initialization" : ((AdType)type).ToString(), ((AdNetworkType)network).ToString(), 0L);
                }

                UserInterfaceHelper.Managers.Profiles.Player.Ads.RemoveAll(a => a.AdNetwork == network && a.AdType == type);
                UserInterfaceHelper.Managers.Profiles.Player.Ads.Add(new ProfileAds() {AdNetwork = network, AdType = type, Created = DateTime.Now, Enabled = adEnabled});
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Hides the banner, if there is any showing
        /// </summary>
		protected void HideBanner()
        {
			// Hides every banner in the list that reports itself visible, not just the one shown
			// last.
			foreach(var i in _bannerWrappers)
			{
                if (Wrappers[i].IsVisible)
                {
                    Wrappers[i].HideBanner(); 
                }
            }      
        }
        
        protected void ShowBanner()
        {
            // With no banner network configured this does nothing.
            if (_bannerWrappers.Count == 0) 
			    return;

            // Round robin: with 3 banner wrappers and _bannerShows at 4, index 1 is shown and the
            // counter moves on to 5.
            int i = _bannerShows % _bannerWrappers.Count;
           	// The marker brackets the plugin call, so a crash inside ShowBanner excludes this
           	// network for banners next time; the other show methods do the same.
           	CreateCheckFile((byte)Wrappers[_bannerWrappers[i]].AdNetwork, (byte)AdType.Banner);
            Wrappers[_bannerWrappers[i]].ShowBanner();
            UpdateAdCheck((byte)Wrappers[_bannerWrappers[i]].AdNetwork, (byte)AdType.Banner, true);
            _bannerShows++;
        }
        
        protected void ShowOfferWall()
        {
			if (_offerWallWrappers.Count == 0)
				return;

            // Rotates through offer walls in the same way as ShowBanner, with its own counter.
            int i = _offerWallShows % _offerWallWrappers.Count;
			CreateCheckFile((byte)Wrappers[_offerWallWrappers[i]].AdNetwork, (byte)AdType.OfferWall);
            Wrappers[_offerWallWrappers[i]].ShowOfferWall();
			UpdateAdCheck((byte)Wrappers[_offerWallWrappers[i]].AdNetwork, (byte)AdType.OfferWall, true);
            _offerWallShows++;
        }
        
        protected void ShowFullscreen()
        {
            ShowFullscreen(null);
        }

        /// <param name="sceneAfter"></param>
        protected void ShowFullscreen(UserInterfaceHelper.SceneType? sceneAfter)
        {
			if (_fullscreenWrappers.Count == 0)
				return;

            // sceneAfter is null when this is reached through ShowAd.
            int i = _fullscreenShows % _fullscreenWrappers.Count;
           	CreateCheckFile((byte)Wrappers[_fullscreenWrappers[i]].AdNetwork, (byte)AdType.Fullscreen);
			Wrappers[_fullscreenWrappers[i]].ShowFullscreen(sceneAfter);
			UpdateAdCheck((byte)Wrappers[_fullscreenWrappers[i]].AdNetwork, (byte)AdType.Fullscreen, true);
			_fullscreenShows++;        
        }
        
        protected void ShowVideo(VideoType video)
        {
			if (_videoWrappers.Count == 0)
				return;

            // Same rotation for videos; the VideoType is handed to the chosen wrapper.
            int i = _videoShows % _videoWrappers.Count;
           	CreateCheckFile((byte)Wrappers[_videoWrappers[i]].AdNetwork, (byte)AdType.Video);
			Wrappers[_videoWrappers[i]].ShowVideo(video);
            UpdateAdCheck((byte)Wrappers[_videoWrappers[i]].AdNetwork, (byte)AdType.Video, true);
			_videoShows++;
        }
        
        /// <summary>
        /// Determines whether there are banners available.
        /// </summary>
        /// <returns><c>true</c> if this instance is banner available; otherwise, <c>false</c>.</returns>
        protected bool IsBannerAvailable()
        {
			// Before Initialize has finished, every availability check reports false.
			if (!_initialized)
				return false;

            // In loop mode the search starts at the current counter, visits each wrapper once, and
            // advances the counter past each one that is not ready. For example, with 3 wrappers
            // and _bannerShows at 5 it checks indices 2, 0 and 1. On success the counter stays on
            // the ready wrapper, so the next ShowBanner uses it; if none is ready the counter ends
            // at 8, which maps to index 2 again.
            if (AppRunner.GameConfig.Settings.Advertising.PlayInALoop)
            {
                // An empty list skips the loop and returns false, so the modulo is never taken
                // over zero.
                for (int i = _bannerWrappers.Count; i > 0; i--)
                {
                    int index = _bannerShows % _bannerWrappers.Count;
                    // Each readiness query is itself a plugin call, so it is bracketed by a marker
                    // and then recorded as enabled once it returns.
                    CreateCheckFile((byte)Wrappers[_bannerWrappers[index]].AdNetwork, (byte)AdType.Banner);
                    bool checkedBanner = Wrappers[_bannerWrappers[index]].IsBannerAvaliable();
                    UpdateAdCheck((byte)Wrappers[_bannerWrappers[index]].AdNetwork, (byte)AdType.Banner, true);

                    if (checkedBanner)
                    {
                        return true;
                    }
                    _bannerShows++;
                }
            }
            else
            {
                // Otherwise the search always starts from the highest-priority wrapper and sets
                // the counter to the index being checked, so ShowBanner shows the first ready one;
                // if none is ready the counter is left on the last index.
                for (int i = 0; i < _bannerWrappers.Count; i++)
                {
                    _bannerShows = i;
                    CreateCheckFile((byte)Wrappers[_bannerWrappers[i]].AdNetwork, (byte)AdType.Banner);
                    bool checkedBanner = Wrappers[_bannerWrappers[i]].IsBannerAvaliable();
                    UpdateAdCheck((byte)Wrappers[_bannerWrappers[i]].AdNetwork, (byte)AdType.Banner, true);

                    if (checkedBanner)
                    {
                        return true;
                    }
                }
            }

		    return false;
        }

        /// <summary>
        /// Determines whether there are OfferWalls available.
        /// </summary>
        /// <returns><c>true</c> if this instance is 's offer wall available; otherwise, <c>false</c>.</returns>
        protected bool IsOfferWallAvailable()
        {
            if (!_initialized)
                return false;

            // Same two search modes as IsBannerAvailable, applied to offer walls and
            // _offerWallShows.
            if (AppRunner.GameConfig.Settings.Advertising.PlayInALoop)
            {
                for (int i = _offerWallWrappers.Count; i > 0; i--)
                {
                    int index = _offerWallShows % _offerWallWrappers.Count;
                    CreateCheckFile((byte)Wrappers[_offerWallWrappers[index]].AdNetwork, (byte)AdType.OfferWall);
                    bool checkedOfferWall = Wrappers[_offerWallWrappers[index]].IsOfferWallAvaliable();
                    UpdateAdCheck((byte)Wrappers[_offerWallWrappers[index]].AdNetwork, (byte)AdType.OfferWall, true);

                    if (checkedOfferWall)
                    {
                        return true;
                    }

                    _offerWallShows++;
                }
            }
            else
            {
                for (int i = 0; i < _offerWallWrappers.Count; i++)
                {
                    _offerWallShows = i;
                    CreateCheckFile((byte)Wrappers[_offerWallWrappers[i]].AdNetwork, (byte)AdType.OfferWall);
                    bool checkedOfferWall = Wrappers[_offerWallWrappers[i]].IsOfferWallAvaliable();
                    UpdateAdCheck((byte)Wrappers[_offerWallWrappers[i]].AdNetwork, (byte)AdType.OfferWall, true);

                    if (checkedOfferWall)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether there are Fullscreens available.
        /// </summary>
        /// <returns><c>true</c> if this instance is fullscreen available; otherwise, <c>false</c>.</returns>
        protected bool IsFullscreenAvailable()
        {
            if (!_initialized)
                return false;
            
            // Same two search modes as IsBannerAvailable, applied to fullscreen wrappers and
            // _fullscreenShows.
            if (AppRunner.GameConfig.Settings.Advertising.PlayInALoop)
            {
                for (int i = _fullscreenWrappers.Count; i > 0; i--)
                {
                    int index = _fullscreenShows % _fullscreenWrappers.Count;
                    CreateCheckFile((byte)Wrappers[_fullscreenWrappers[index]].AdNetwork, (byte)AdType.Fullscreen);
                    bool checkedFullscreen = Wrappers[_fullscreenWrappers[index]].IsFullscreenAvaliable();
                    UpdateAdCheck((byte)Wrappers[_fullscreenWrappers[index]].AdNetwork, (byte)AdType.Fullscreen, true);
                   
                    if (checkedFullscreen)
                    {
                        return true;
                    }
                    _fullscreenShows++;
                }
            }
            else
            {
                for(int i = 0; i < _fullscreenWrappers.Count; i++)
                {
                    _fullscreenShows = i;
                    CreateCheckFile((byte)Wrappers[_fullscreenWrappers[i]].AdNetwork, (byte)AdType.Fullscreen);
                    bool checkedFullscreen = Wrappers[_fullscreenWrappers[i]].IsFullscreenAvaliable();
                    UpdateAdCheck((byte)Wrappers[_fullscreenWrappers[i]].AdNetwork, (byte)AdType.Fullscreen, true);

                    if (checkedFullscreen)
                    {
                        return true;
                    }
                }
            }
           
            return false;
        }

        /// <summary>
        /// Determines whether there are videos available.
        /// </summary>
        /// <returns><c>true</c> if this instance is video available; otherwise, <c>false</c>.</returns>
		protected bool IsVideoAvailable(VideoType video)
        {
			if (!_initialized)
				return false;
            
            // Same two search modes as IsBannerAvailable, applied to video wrappers and
            // _videoShows, with the VideoType forwarded to each wrapper's check.
            if (AppRunner.GameConfig.Settings.Advertising.PlayInALoop)
            {
                for (int i = _videoWrappers.Count; i > 0; i--)
                {
                    int index = _videoShows % _videoWrappers.Count;
                    CreateCheckFile((byte)Wrappers[_videoWrappers[index]].AdNetwork, (byte)AdType.Video);
                    bool checkedVideo = Wrappers[_videoWrappers[index]].IsVideoAvailable(video);
                    UpdateAdCheck((byte)Wrappers[_videoWrappers[index]].AdNetwork, (byte)AdType.Video, true);

                    if (checkedVideo)
                    {
                        return true;
                    }             
                    _videoShows++;
                }
            }
            else
            {
                for(int i = 0; i < _videoWrappers.Count; i++)
                {
                    _videoShows = i;
                    CreateCheckFile((byte)Wrappers[_videoWrappers[i]].AdNetwork, (byte)AdType.Video);
                    bool checkedVideo = Wrappers[_videoWrappers[i]].IsVideoAvailable(video);
                    UpdateAdCheck((byte)Wrappers[_videoWrappers[i]].AdNetwork, (byte)AdType.Video, true);
                
                    if (checkedVideo)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
