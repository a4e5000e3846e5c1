// Stand-in for the OnePF OpenIAB billing plugin (namespace OnePF) and its global
// OpenIABEventManager events. No store is reached and no money is taken: a purchase FAILS
// ("unpaid") unless a test has called OpenIAB.SetPaidForTests(true). Prices shown come from
// OpenIAB.Prices (sku -> price text) as the start program gives them. Events are raised at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OnePF
{
	public enum OptionsVerifyMode { VERIFY_EVERYTHING, VERIFY_ONLY_KNOWN }

	public class Options
	{
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
		public OptionsVerifyMode verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
		public const string STORE_AMAZON = "com.amazon.apps";
	}

	public class SkuDetails
	{
		public string Sku;
		public string Price;

		public override string ToString() { return "SkuDetails(" + Sku + ", " + Price + ")"; }
	}

	public class Purchase
	{
		public string ItemType = "inapp";
		public string OrderId;
		public string PackageName;
		public string Sku;
		public long PurchaseTime;
		public int PurchaseState;
		public string DeveloperPayload;
		public string Token;
		public string OriginalJson;
		public string Signature;
		public string AppstoreName;

		/// <summary>The purchase as a JSON object.</summary>
		public string Serialize()
		{
			var sb = new StringBuilder("{");
			void Add(string k, object v, bool last = false)
			{
				sb.Append('"').Append(k).Append("\":");
				if (v is string s) sb.Append('"').Append(Escape(s)).Append('"');
				else if (v == null) sb.Append("null");
				else sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
				if (!last) sb.Append(',');
			}
			Add("itemType", ItemType); Add("orderId", OrderId); Add("packageName", PackageName);
			Add("sku", Sku); Add("purchaseTime", PurchaseTime); Add("purchaseState", PurchaseState);
			Add("developerPayload", DeveloperPayload); Add("token", Token); Add("originalJson", OriginalJson);
			Add("signature", Signature); Add("appstoreName", AppstoreName, true);
			return sb.Append('}').ToString();
		}

		internal static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		public override string ToString() { return "Purchase(" + Sku + ", " + OrderId + ", " + AppstoreName + ")"; }
	}

	public class Inventory
	{
		readonly Dictionary<string, SkuDetails> _details = new Dictionary<string, SkuDetails>();
		readonly Dictionary<string, Purchase> _purchases = new Dictionary<string, Purchase>();

		public Inventory() { }

		internal void Add(SkuDetails d) { _details[d.Sku] = d; }
		internal void Add(Purchase p) { _purchases[p.Sku] = p; }

		public SkuDetails GetSkuDetails(string sku) { SkuDetails d; return _details.TryGetValue(sku, out d) ? d : null; }
		public bool HasDetails(string sku) { return _details.ContainsKey(sku); }
		public Purchase GetPurchase(string sku) { Purchase p; return _purchases.TryGetValue(sku, out p) ? p : null; }
		public bool HasPurchase(string sku) { return _purchases.ContainsKey(sku); }

		public override string ToString() { return "Inventory(" + _details.Count + " details, " + _purchases.Count + " purchases)"; }
	}

	public static class OpenIAB
	{
		/// <summary>Set by the start program: sku -> price text. SKUs without a price get no details.</summary>
		public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();

		/// <summary>Start of generated order ids (Google's form).</summary>
		public static string OrderIdPrefix = "GPA.";

		/// <summary>What the game asked, in order: "init", "queryInventory:a,b", "purchase:sku", "consume:sku" ...</summary>
		public static readonly List<string> Calls = new List<string>();

		/// <summary>Purchases made (only when paid for tests), in order.</summary>
		public static readonly List<Purchase> Purchases = new List<Purchase>();

		/// <summary>Purchases not consumed yet (reported again by queryInventory).</summary>
		public static readonly List<Purchase> Owned = new List<Purchase>();

		static bool _paid;
		static int _orderCounter;

		/// <summary>Only a test's own call may make the stand-in store take payment; it is unpaid by default.</summary>
		public static void SetPaidForTests(bool paid) { _paid = paid; }

		public static void mapSku(string sku, string storeName, string storeSku) { }

		public static void init(Options options)
		{
			Calls.Add("init");
			OpenIABEventManager.OnBillingSupported();
		}

		public static void queryInventory(string[] skus)
		{
			Calls.Add("queryInventory:" + string.Join(",", skus ?? new string[0]));
			var inventory = new Inventory();
			foreach (var sku in skus ?? new string[0])
			{
				string price;
				if (sku != null && Prices.TryGetValue(sku, out price))
					inventory.Add(new SkuDetails { Sku = sku, Price = price });
			}
			foreach (var p in Owned) inventory.Add(p);
			OpenIABEventManager.OnQueryInventorySucceeded(inventory);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			Calls.Add("purchase:" + sku);
			if (!_paid)
			{
				OpenIABEventManager.OnPurchaseFailed(
					"Purchase of " + sku + " failed: unpaid (the stand-in store takes no payment)");
				return;
			}

			_orderCounter++;
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			var orderId = string.Format(CultureInfo.InvariantCulture, "{0}{1:0000}-{2:0000}-{3:0000}-{4:00000}",
				OrderIdPrefix, now / 100000000 % 10000, now / 10000 % 10000, now % 10000, _orderCounter);
			var token = Guid.NewGuid().ToString("N");
			var json = string.Format(CultureInfo.InvariantCulture,
				"{{\"orderId\":\"{0}\",\"packageName\":\"stand.in\",\"productId\":\"{1}\",\"purchaseTime\":{2},\"purchaseState\":0,\"developerPayload\":\"{3}\",\"purchaseToken\":\"{4}\"}}",
				Purchase.Escape(orderId), Purchase.Escape(sku ?? ""), now, Purchase.Escape(developerPayload ?? ""), token);
			var purchase = new Purchase
			{
				Sku = sku,
				DeveloperPayload = developerPayload,
				OrderId = orderId,
				PackageName = "stand.in",
				PurchaseTime = now,
				PurchaseState = 0,
				Token = token,
				OriginalJson = json,
				Signature = "",
				AppstoreName = OpenIAB_Android.STORE_GOOGLE
			};
			Purchases.Add(purchase);
			Owned.Add(purchase);
			OpenIABEventManager.OnPurchaseSucceeded(purchase);
		}

		public static void consumeProduct(Purchase purchase)
		{
			Calls.Add("consume:" + (purchase != null ? purchase.Sku : "null"));
			if (purchase == null || !Owned.Remove(purchase))
			{
				OpenIABEventManager.OnConsumePurchaseFailed("Item not owned");
				return;
			}
			OpenIABEventManager.OnConsumePurchaseSucceeded(purchase);
		}

		/// <summary>Back to the first state: unpaid, no prices, nothing recorded, no one listening.</summary>
		public static void ResetForTests()
		{
			_paid = false;
			OpenIABEventManager.Clear();
			Prices.Clear(); Calls.Clear(); Purchases.Clear(); Owned.Clear();
			OrderIdPrefix = "GPA.";
		}
	}
}

/// <summary>The billing plugin's events (global namespace, as the plugin has it).</summary>
public static class OpenIABEventManager
{
	public static event Action billingSupportedEvent;
#pragma warning disable CS0067 // subscribed by the game, never raised by the stand-in
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<OnePF.Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
#pragma warning restore CS0067
	public static event Action<OnePF.Purchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<OnePF.Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	/// <summary>No subscribers, as in a new process (the game's objects of an earlier start never unsubscribed).</summary>
	internal static void Clear()
	{
		billingSupportedEvent = null; billingNotSupportedEvent = null; queryInventorySucceededEvent = null; queryInventoryFailedEvent = null;
		purchaseSucceededEvent = null; purchaseFailedEvent = null; consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
	}

	internal static void OnBillingSupported() { billingSupportedEvent?.Invoke(); }
	internal static void OnQueryInventorySucceeded(OnePF.Inventory inventory) { queryInventorySucceededEvent?.Invoke(inventory); }
	internal static void OnPurchaseSucceeded(OnePF.Purchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
	internal static void OnPurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	internal static void OnConsumePurchaseSucceeded(OnePF.Purchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
	internal static void OnConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}
