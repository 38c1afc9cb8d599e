// Stand-in for Xamarin.InAppBilling (Google Play billing): a plain billing service that knows no
// products and no purchases and refuses every buy. Security.Unify decodes nothing: no licence key
// is made. Only a test's own call (InAppBillingService.AddPurchaseForTest) adds a purchase.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling
{
	public static class ItemType
	{
		public const string Product = "inapp";
	}

	public class Product
	{
		public string ProductId { get; set; }
		public string Description { get; set; }
		public string Price { get; set; }
	}

	public class Purchase
	{
		public string ProductId { get; set; }
		public string OrderId { get; set; }
		public long PurchaseTime { get; set; }
	}

	/// <summary>
	/// The device's billing service: the purchases of the signed-in account.
	/// </summary>
	public static class InAppBillingService
	{
		static readonly List<Purchase> s_purchases = new List<Purchase>();

		internal static object Lock => s_purchases;

		internal static List<Purchase> Purchases => s_purchases;

		/// <summary>
		/// For tests only: the account owns the product from now on.
		/// </summary>
		public static void AddPurchaseForTest(string productId, string orderId)
		{
			lock (s_purchases)
			{
				s_purchases.Add(new Purchase { ProductId = productId, OrderId = orderId, PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
			}
		}
	}

	public class InAppBillingServiceConnection
	{
		readonly Activity _activity;

		public InAppBillingServiceConnection(Activity activity, string publicKey)
		{
			_activity = activity;
		}

		public event Action OnConnected;

		public InAppBillingHandler BillingHandler { get; private set; }

		/// <summary>
		/// Binds to the service; OnConnected follows on the main thread, as Android's binding does.
		/// </summary>
		public void Connect()
		{
			BillingHandler = new InAppBillingHandler();
			var looper = SynchronizationContext.Current;
			if (looper != null)
			{
				looper.Post(_ => OnConnected?.Invoke(), null);
			}
			else
			{
				OnConnected?.Invoke();
			}
		}

		public void Disconnect()
		{
			BillingHandler = null;
		}
	}

	public class InAppBillingHandler
	{
		const int BillingUnavailable = 3;

		public event Action<int, Bundle> OnGetProductsError;
		public event Action<Bundle> OnInvalidOwnedItemsBundleReturned;
		public event Action<int, string> OnProductPurchasedError;
		public event Action<int, string> OnPurchaseConsumedError;
		public event Action<string> InAppBillingProcesingError;

		/// <summary>
		/// The service knows no products.
		/// </summary>
		public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
		{
			return Task.FromResult<IList<Product>>(new List<Product>());
		}

		public IList<Purchase> GetPurchases(string itemType)
		{
			lock (InAppBillingService.Lock)
			{
				return new List<Purchase>(InAppBillingService.Purchases);
			}
		}

		/// <summary>
		/// Every buy is refused.
		/// </summary>
		public void BuyProduct(Product product)
		{
			OnProductPurchasedError?.Invoke(BillingUnavailable, product.ProductId);
		}

		public void ConsumePurchase(Purchase purchase)
		{
			lock (InAppBillingService.Lock)
			{
				InAppBillingService.Purchases.RemoveAll(p => p.ProductId == purchase.ProductId && p.OrderId == purchase.OrderId);
			}
		}

		/// <summary>
		/// No buy is ever started, so no result belongs to the billing service.
		/// </summary>
		public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}
	}
}

namespace Xamarin.InAppBilling.Utilities
{
	public static class Security
	{
		/// <summary>
		/// Decodes nothing: the stand-in service needs no key, and none is made.
		/// </summary>
		public static string Unify(string[] element, int[] order)
		{
			return null;
		}
	}
}
