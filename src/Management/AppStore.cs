/*
 * Wraps the OpenIAB billing plugin so the game can sell stars, coins and an unlimited
 * fuel-and-repair pass through the Google and Amazon stores. Start maps each configured SKU to its
 * store ids and calls init. The events hooked in OnEnable then drive everything else: billing
 * support leads to an inventory query, and that query's result sets Initialized and Supported and
 * raises InitializationCompleted. BuyItem records an amount and a time-stamped payload in static
 * fields, and purchaseSucceededEvent checks the purchase against them, parks the amount under the
 * order id and asks the store to consume it. When consumption succeeds, the amount is credited to
 * the profile, reported to the game server and analytics, and achievements and the rating prompt
 * are triggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppRunner = Management.AppRunner;
using Base;
using Plugins;
using Plugins.Google.Analytics;
using UnityEngine;
using System.Collections;

namespace Management
{
    public class AppStore : BaseBehaviour
    {
        /// <summary>
        /// Compared against purchase SKUs when reporting to the server, where it adds c3 minutes,
        /// and on consumption, where it refills fuel and clears damage instead of crediting
        /// currency.
        /// </summary>
        public const string SKU_UNLIMITED_FR = "unlimited_fuel_repair";

        /// <summary>
        /// Device identifier that turns on ShowDebugInfo logging in Start when it matches the
        /// running device.
        /// </summary>
        public const string KINDLE_NORBEREX = "5b3745d384dfcba5a2978a8c3c7e9804";

        public bool DebugMode;

        /// <summary>
        /// Passed to OpenIAB in Start as the key for the Google store.
        /// </summary>
        public string PublicKey;

        /// <summary>
        /// Every Google order id must start with this prefix, or purchaseSucceededEvent rejects the
        /// purchase.
        /// </summary>
        public string CosTamCosTam;

        /// <summary>
        /// Store id mapping per game SKU. The same list drives the inventory query and the restore
        /// loop in queryInventorySucceededEvent, so a SKU missing here is never queried or
        /// restored.
        /// </summary>
        public List<StoreSkuMapping> Skus;

        /// <summary>
        /// Raised with true after a successful inventory query, or with false when billing is
        /// unsupported or the query fails. Checked for null before each call.
        /// </summary>
        public static Action<bool> InitializationCompleted;

        /// <summary>
        /// Details of the SKUs the inventory query returned. UpdateServer looks up the price here.
        /// </summary>
        public static List<OnePF.SkuDetails> QueriedSkus { get; protected set; }

        /// <summary>
        /// Set true in Start before billing is known, then overwritten by the billing and inventory
        /// callbacks, so read it together with Initialized.
        /// </summary>
        public static bool Supported;

        /// <summary>
        /// Becomes true once the billing-not-supported, inventory-succeeded or inventory-failed
        /// callback has run, whatever the outcome.
        /// </summary>
        public static bool Initialized;

        public static bool ShowDebugInfo;

        /// <summary>
        /// Amount to credit for the purchase in progress. It is set by BuyItem or, for restored
        /// purchases, from the purchase config, then moved into _awaitingForConsumption and reset
        /// to 0 once handled.
        /// </summary>
        [SerializeField]
        private static int _amount;

        /// <summary>
        /// Payload sent with the last purchase request. Google purchases whose payload differs are
        /// rejected. It is cleared after every success or failure.
        /// </summary>
        [SerializeField]
        private static string _devPayload;

        /// <summary>
        /// Maps an order id to the amount to credit. This bridges purchaseSucceededEvent and the
        /// later consumePurchaseSucceededEvent, which carries no amount. Amazon entries are keyed
        /// by the orderId inside the original JSON.
        /// </summary>
        private readonly Dictionary<string, int> _awaitingForConsumption = new Dictionary<string, int>();

        /// <summary>
        /// Prefix for analytics labels, e.g. account 42 with bundle 1.3 gives "(42 1.3) ".
        /// </summary>
        protected string UID
        {
            get
            {
                return "(" + UserInterface.UserInterfaceHelper.Managers.Profiles.Player.AccountId + " "
                       + UserInterface.UserInterfaceHelper.Managers.Runner.BundleVersion + ") ";
            }
        }

        /// <summary>
        /// Init results arrive asynchronously through the billing events, which are already hooked
        /// because Unity calls OnEnable before Start.
        /// </summary>
        private void Start()
        {
            ShowDebugInfo = SystemInfo.deviceUniqueIdentifier == KINDLE_NORBEREX;

            Supported = true;
            QueriedSkus = new List<OnePF.SkuDetails>();

            foreach (StoreSkuMapping x in Skus)
            {
                // Each game SKU name is mapped to its Google and Amazon product ids, so the rest
                // of this class uses only SkuName.
                OnePF.OpenIAB.mapSku( x.SkuName, OnePF.OpenIAB_Android.STORE_GOOGLE, x.Google );
                OnePF.OpenIAB.mapSku( x.SkuName, OnePF.OpenIAB_Android.STORE_AMAZON, x.Amazon );
            }

            var options = new OnePF.Options
                          {
                              verifyMode = OnePF.OptionsVerifyMode.VERIFY_ONLY_KNOWN,
                              storeKeys = new Dictionary<string, string>
                                          {
                                              { OnePF.OpenIAB_Android.STORE_GOOGLE, PublicKey }
                                          }
                          };

            OnePF.OpenIAB.init( options );
        }

        /// <summary>
        /// The subscriptions mirror OnDisable one for one. A handler added here must also be
        /// removed there, or the plugin keeps calling a disabled component.
        /// </summary>
        private void OnEnable()
        {
            OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }

        private void OnDisable()
        {
            OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }

        /// <summary>
        /// Only one purchase can be pending at a time: each call overwrites the _amount and
        /// _devPayload that the next success callback reads. amount defaults to 0, which is what
        /// consumption then credits.
        /// </summary>
        public static void BuyItem( string sku, int amount = 0 )
        {
            var now = DateTime.Now;

            _amount = amount;
            // Zero-padded local time: four-digit year, two-digit month and day, an underscore,
            // then hour, minute, second and three-digit milliseconds.
            _devPayload = string.Format( "CPG3D_{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}{6:000}",
                                         now.Year,
                                         now.Month,
                                         now.Day,
                                         now.Hour,
                                         now.Minute,
                                         now.Second,
                                         now.Millisecond );

            OnePF.OpenIAB.purchaseProduct( sku, _devPayload );
        }

        /// <summary>
        /// Posts the purchase record to the game server after the profile has already been
        /// credited. The response is awaited but never read, so a server failure does not undo the
        /// credit.
        /// </summary>
        private IEnumerator UpdateServer(int stars, int coins, string orderId, string sku, long ptime)
        {
            // In the Unity editor nothing is sent, and the failure message window is shown
            // instead.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                StartCoroutine("PurchaseFailed", "UPDATING SERVER IN UNITY EDITOR" + Environment.NewLine + "IS DISABLED");
                yield break;
            }

            var call = new Dictionary<string, object>
                       {
                           {"action", "iap"},
                           {"method", "save"},
                           {"pid", UserInterface.UserInterfaceHelper.Managers.Profiles.Player.AccountId},
                           {"oid", orderId},
                           {"sku", sku},
                           {"ptime", ptime}
                       };

            var data = call;

            // Optional keys are added only when they apply: c1 for stars, c2 for coins, and c3
            // with the pass length in minutes.
            if (stars > 0)
            {
                data.Add( "c1", stars );
            }

            if (coins > 0)
            {
                data.Add( "c2", coins );
            }

            if (sku == SKU_UNLIMITED_FR)
            {
                data.Add( "c3", AppRunner.GameConfig.Settings.CoreLoop.UnlimitedFuelRepairMinutes );
            }

            // The price is included only if this SKU came back in the inventory query.
            var details = QueriedSkus.FirstOrDefault( p => p.Sku == sku );
            if (details != null)
            {
                data.Add( "price", details.Price );
            }

            var request = new WWWForm();
            // The whole dictionary is serialized to JSON and encrypted with the game secret key
            // and IV into a single form field named data.
            request.AddField( "data", Utils.Encryption.Encrypt( data.toJson(), GameVariables.SecretKey, GameVariables.SecretIv ) );

            var www = new WWW( UserInterface.UserInterfaceHelper.Managers.Runner.GameServerUrl, request );
            yield return www;
        }

        /// <summary>
        /// Started by name through StartCoroutine(string, ...), so renaming it breaks those calls
        /// only at runtime. It prefers the in-game GUI window over the menu one and shows the
        /// message for 5 seconds; if neither exists, nothing is shown.
        /// </summary>
        private IEnumerator PurchaseFailed(string message)
        {
            if (UserInterface.UserInterfaceHelper.Managers.AppGameGui != null)
            {
                UserInterface.UserInterfaceHelper.Managers.AppGameGui.MessageWindow.Show( message );
                yield return new WaitForSeconds( 5.0f );
                UserInterface.UserInterfaceHelper.Managers.AppGameGui.MessageWindow.Hide();
                yield break;
            }

            if (UserInterface.UserInterfaceHelper.Managers.AppMenu != null)
            {
                UserInterface.UserInterfaceHelper.Managers.AppMenu.MessageWindow.Show( message );
                yield return new WaitForSeconds( 5.0f );
                UserInterface.UserInterfaceHelper.Managers.AppMenu.MessageWindow.Hide();
            }
        }

        private void billingSupportedEvent()
        {
            // The inventory is queried only after billing is confirmed, and its callbacks finish
            // initialization.
            OnePF.OpenIAB.queryInventory( Skus.Select( s => s.SkuName ).ToArray() );
        }

        private void billingNotSupportedEvent( string error )
        {
            Supported = false;
            Initialized = true;

            if (InitializationCompleted != null)
            {
                InitializationCompleted( false );
            }
        }

        private void queryInventorySucceededEvent( OnePF.Inventory inventory )
        {
            if (ShowDebugInfo)
            {
                Debug.Log( "queryInventorySucceededEvent: " + inventory );
            }

            Initialized = true;
            Supported = true;

            // Restores purchases the store still holds unconsumed. Each one gets its config amount
            // plus bonus and its own payload, then goes through purchaseSucceededEvent as if it
            // had just been bought.
            foreach (string sku in Skus.Select( s => s.SkuName ))
            {
                if (inventory.HasDetails( sku ))
                {
                    QueriedSkus.Add( inventory.GetSkuDetails( sku ) );
                }

                if (inventory.HasPurchase( sku ))
                {
                    var purchase = inventory.GetPurchase( sku );

                    var purchaseConfig = AppRunner.GameConfig.Settings.Purchases.FirstOrDefault( p => p.SkuName == purchase.Sku );
                    // If no config entry matches, _amount is left unchanged.
                    if (purchaseConfig != null)
                    {
                        _amount = purchaseConfig.Amount + purchaseConfig.Bonus;
                    }

                    // Copying the purchase's own payload lets it pass the payload comparison in
                    // purchaseSucceededEvent.
                    _devPayload = purchase.DeveloperPayload;

                    purchaseSucceededEvent( purchase );
                }
            }

            if (InitializationCompleted != null)
            {
                InitializationCompleted( true );
            }
        }

        private void queryInventoryFailedEvent( string error )
        {
            if (ShowDebugInfo)
            {
                Debug.Log( "queryInventoryFailedEvent: " + error );
            }

            Supported = false;
            Initialized = true;

            if (InitializationCompleted != null)
            {
                InitializationCompleted( false );
            }
        }

        private void purchaseSucceededEvent( OnePF.Purchase purchase )
        {
            if (ShowDebugInfo)
            {
                Debug.Log( "purchaseSucceededEvent: " + purchase );
                Debug.Log( purchase.Serialize() );
            }

            // A Google purchase must carry the payload this session sent. On a mismatch the error
            // goes to analytics, the message window is shown, and the purchase is neither consumed
            // nor credited.
            if (purchase.AppstoreName == OnePF.OpenIAB_Android.STORE_GOOGLE && purchase.DeveloperPayload != _devPayload)
            {
                if (ShowDebugInfo)
                {
                    Debug.Log( "Wrong payload!" );
                }

                GoogleAnalytics.SendEvent( "IAP", "validation_error_dp", UID + purchase.OrderId, 0 );
                StartCoroutine( "PurchaseFailed", UserInterface.GameLocalization.Common.Labels.AppPurchaseFailed );

                _amount = 0;
                _devPayload = string.Empty;

                return;
            }

            // Google order ids are checked against the CosTamCosTam prefix with the same failure
            // handling.
            if (purchase.AppstoreName == OnePF.OpenIAB_Android.STORE_GOOGLE
                && !purchase.OrderId.StartsWith( CosTamCosTam ))
            {
                if (ShowDebugInfo)
                {
                    Debug.Log( "Wrong OID!" );
                }

                GoogleAnalytics.SendEvent( "IAP", "validation_error_oid", UID + purchase.OrderId, 0 );
                StartCoroutine( "PurchaseFailed", UserInterface.GameLocalization.Common.Labels.AppPurchaseFailed );

                _amount = 0;
                _devPayload = string.Empty;

                return;
            }

            // Amazon purchases are keyed by the orderId in their original JSON, which
            // consumePurchaseSucceededEvent reads the same way. Both sides must derive the same
            // key or the amount is not found. Dictionary.Add throws if that order id is already
            // waiting.
            if (purchase.AppstoreName == OnePF.OpenIAB_Android.STORE_AMAZON)
            {
                _awaitingForConsumption.Add( ((Dictionary<string, object>)purchase.OriginalJson.dictionaryFromJson())[ "orderId" ].ToString(), _amount );
            }
            else
            {
                _awaitingForConsumption.Add( purchase.OrderId, _amount );
            }

            // The static state is reset before consuming, so the amount now lives only in
            // _awaitingForConsumption.
            _amount = 0;
            _devPayload = string.Empty;

            OnePF.OpenIAB.consumeProduct( purchase );
        }

        private void purchaseFailedEvent( string error )
        {
            if (ShowDebugInfo)
            {
                Debug.Log( "purchaseFailedEvent: " + error );
            }

            _amount = 0;
            _devPayload = string.Empty;

            // Errors containing -1005, or a user-cancel message in either spelling and any case,
            // are dropped with no analytics and no message.
            if (error.Contains( "-1005" ))
            {
                return;
            }

            if (error.ToLowerInvariant().Contains( "user cancelled" ))
            {
                return;
            }

            if (error.ToLowerInvariant().Contains( "user canceled" ))
            {
                return;
            }

            GoogleAnalytics.SendEvent( "IAP", "purchase_error", UID + error, 0 );
            StartCoroutine( "PurchaseFailed", UserInterface.GameLocalization.Common.Labels.AppPurchaseFailed );
        }

        private void consumePurchaseSucceededEvent( OnePF.Purchase purchase )
        {
            if (ShowDebugInfo)
            {
                Debug.Log( "consumePurchaseSucceededEvent: " + purchase );
            }

            var amount = 0;
            var oid = purchase.AppstoreName == OnePF.OpenIAB_Android.STORE_AMAZON
                          ? ((Dictionary<string, object>)purchase.OriginalJson.dictionaryFromJson())[ "orderId" ].ToString()
                          : purchase.OrderId;

            try
            {
                // If the order id is missing, TryGetValue leaves amount at 0, so the SKU branch
                // below still runs but credits nothing.
                _awaitingForConsumption.TryGetValue( oid, out amount );
                _awaitingForConsumption.Remove( oid );
            }
            catch (Exception)
            {
                // nothing
            }

            if (ShowDebugInfo)
            {
                Debug.Log( "buying " + amount + " " + purchase.Sku );
            }

            // The SKU prefix picks the currency; the amount comes from the awaiting map, not from
            // the SKU.
            if (purchase.Sku.StartsWith( "stars" ))
            {
                UserInterface.UserInterfaceHelper.Managers.Profiles.ActionBuy( amount, 0 );
                StartCoroutine( UpdateServer( amount, 0, oid, purchase.Sku, purchase.PurchaseTime ) );
            }
            else if (purchase.Sku.StartsWith( "coins" ))
            {
                UserInterface.UserInterfaceHelper.Managers.Profiles.ActionBuy( 0, amount );
                StartCoroutine( UpdateServer( 0, amount, oid, purchase.Sku, purchase.PurchaseTime ) );
            }
            else if (purchase.Sku == SKU_UNLIMITED_FR)
            {
                // The pass refills the current car, clears its damage and adds
                // UnlimitedFuelRepairMinutes × 60 seconds, e.g. 30 minutes adds 1800. The profile
                // is then saved.
                AppRunner.CarInfo.Owned.CurrentFuel = AppRunner.CarInfo.Owned.MaxFuel;
                AppRunner.CarInfo.Owned.CurrentDamage = 0;

                UserInterface.UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds += AppRunner.GameConfig.Settings.CoreLoop.UnlimitedFuelRepairMinutes * 60;
                UserInterface.UserInterfaceHelper.Managers.Profiles.Save( true, false );

                // The menu toolbar is refreshed when it exists, otherwise the in-game one.
                if (UserInterface.UserInterfaceHelper.Managers.AppMenu != null)
                {
                    UserInterface.UserInterfaceHelper.Managers.AppMenu.Toolbar.RefreshFuelRepairs();
                }
                else if (UserInterface.UserInterfaceHelper.Managers.AppGameGui != null)
                {
                    UserInterface.UserInterfaceHelper.Managers.AppGameGui.Toolbar.RefreshFuelRepairs();
                }

                StartCoroutine( UpdateServer( 0, 0, oid, purchase.Sku, purchase.PurchaseTime ) );
            }
            else
            {
                if (ShowDebugInfo)
                {
                    Debug.Log( "nothing bought!" );
                }
            }

            // Analytics, achievements and the rating prompt run for every consumed purchase,
            // including the nothing-bought case.
            GoogleAnalytics.SendEvent( "IAP", "purchased", UID + purchase.Sku, amount );

            AppRunner.Achieve( new[]
                               {
                                   AppRunner.AchievementsTypes.Shopping,
                                   AppRunner.AchievementsTypes.TotalStars,
                                   AppRunner.AchievementsTypes.TotalCoins
                               } );

            AppRunner.Rate( AppRunner.RatingSystemStarterType.Shopping );
        }

        /// <summary>
        /// A failed consume only reports to analytics. The amount stays in _awaitingForConsumption
        /// and nothing is credited.
        /// </summary>
        private void consumePurchaseFailedEvent( string error )
        {
            if (ShowDebugInfo)
            {
                Debug.Log( "consumePurchaseFailedEvent: " + error );
            }

            GoogleAnalytics.SendEvent( "IAP", "consume_error", UID + error, 0 );
        }
    }
}
