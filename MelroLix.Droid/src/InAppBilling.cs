/*
 * Provides the Android side of in-app purchasing through Xamarin.InAppBilling, and keeps an
 * install date and an AppPurchase flag in the default shared preferences. The constructor stores
 * the install date once and then opens the billing service connection. When that connection
 * reports success, error handlers are attached and GetInventory loads the product list and calls
 * RestorePurchases. RestorePurchases reloads the owned purchases and writes the AppPurchase flag,
 * and HasAppBeenPurchased reads that flag back, so its answer reflects the last refresh rather
 * than a live store query. BuyProduct starts a purchase flow whose result returns through
 * ActivityResult, which refreshes purchases again.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.InAppBilling;
using Xamarin.InAppBilling.Utilities;
using MelroLix.Droid;
using Android.OS;
using Android.Content;
using Android.Preferences;
using Android.App;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(InAppBilling))]
namespace MelroLix.Droid
{
    public class InAppBilling : IInAppBilling
    {
        /// <summary>
        /// Created in Initialize. Its BillingHandler is used by the purchase, consume and restore
        /// methods.
        /// </summary>
        InAppBillingServiceConnection _serviceConnection;
        /// <summary>
        /// Products from the last inventory query. The list starts empty, and GetInventory never
        /// leaves it null after a successful query.
        /// </summary>
        IList<Product> _products;
        /// <summary>
        /// Purchases from the last RestorePurchases call. In developer billing mode with no
        /// products loaded, BuyProduct also adds a local entry here.
        /// </summary>
        IList<Purchase> _purchases;
        /// <summary>
        /// The application context, not the activity, is kept here; it is used only to open shared
        /// preferences.
        /// </summary>
        readonly Context _appContext;

        string _InAppPurchaseID;
        /// <summary>
        /// When true, the Google test product IDs are queried, and BuyProduct can grant a local
        /// purchase when no products are loaded.
        /// </summary>
        bool _DeveloperBilling;

        /// <summary>
        /// Security.Unify combines licenceKeyParts and order into the key that is handed to the
        /// billing connection.
        /// </summary>
        public InAppBilling(Activity appActivity, string[] licenceKeyParts, int[] order, string inAppPurchaseID, bool developerBilling)
        {
            _DeveloperBilling = developerBilling;
            _InAppPurchaseID = inAppPurchaseID;
            _appContext = appActivity.ApplicationContext;
            _products = new List<Product>();
            _purchases = new List<Purchase>();

            // Install date
            var prefs = PreferenceManager.GetDefaultSharedPreferences(_appContext);
            // The date is written only on first run, so later launches keep the original date.
            // IsDemoPeriod parses this string back with DateTime.Parse.
            if (!prefs.Contains("InstallDate"))
            {
                var editor = prefs.Edit();
                editor.PutString("InstallDate"
                               , DateTime.Now.ToString());
                editor.Apply();
            }

            // Init service
            var licencekey = Security.Unify(licenceKeyParts, order);
            // Connecting is asynchronous, so _products stays empty until OnConnected runs
            // GetInventory.
            Initialize(appActivity, licencekey);
        }

        /// <summary>
        /// Disconnects from the billing service when this object is finalized, but only if a
        /// connection was created.
        /// </summary>
        ~InAppBilling()
        {
            if (_serviceConnection != null)
            {
                _serviceConnection.Disconnect();
            }
        }

        void Initialize(Activity appActivity, string licenceKey)
        {
            // Create service connection
            _serviceConnection = new InAppBillingServiceConnection(appActivity, licenceKey);
            // BillingHandler is used only inside this callback, after the connection reports
            // success.
            _serviceConnection.OnConnected += () => 
            { 
                // These handlers only write to the console; no cached list or preference changes
                // on an error.
                _serviceConnection.BillingHandler.OnGetProductsError += (responseCode, ownedItems) =>
                    { Console.WriteLine("OnGetProductsError: {0}", responseCode); };
                _serviceConnection.BillingHandler.OnInvalidOwnedItemsBundleReturned += (ownedItems) =>
                    { Console.WriteLine("OnInvalidOwnedItemsBundleReturned"); };
                _serviceConnection.BillingHandler.OnProductPurchasedError += (responseCode, sku) =>
                    { Console.WriteLine("OnProductPurchasedError: {0}", responseCode); };
                _serviceConnection.BillingHandler.OnPurchaseConsumedError += (responseCode, token) =>
                    { Console.WriteLine("OnPurchaseConsumedError: {0}", responseCode); };
                _serviceConnection.BillingHandler.InAppBillingProcesingError += (message) =>
                    { Console.WriteLine("InAppBillingProcesingError"); };

                // Load inventory or available products
                GetInventory();
            };

            // Connect to Google Play Services
            _serviceConnection.Connect();
        }

        /// <summary>
        /// Converts the cached purchases without querying the store. Call RestorePurchases first to
        /// get current data.
        /// </summary>
        public IList<WhatPurchase> GetPurchases()
        {
            // Create an iList of your own structure Products
            IList<WhatPurchase> lstReturn = new List<WhatPurchase>();

            foreach (var p in _purchases)
            {
                WhatPurchase whatPurchase = new WhatPurchase();
                whatPurchase.ProductID = p.ProductId;
                // PurchaseDate below treats PurchaseTime as milliseconds since the Unix epoch. For
                // example, 86,400,000 gives 2 Jan 1970 00:00 UTC, which is then shifted to local
                // time and formatted as a string.
                whatPurchase.OrderID = p.OrderId;
                // From epoch to datetime
                whatPurchase.PurchaseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                    .AddMilliseconds(p.PurchaseTime).ToLocalTime().ToString();

                lstReturn.Add(whatPurchase);
            }

            return lstReturn;
        }

        public IList<WhatProduct> GetProducts()
        {
            // Create an iList of your own structure Products
            IList<WhatProduct> lstReturn = new List<WhatProduct>();

            foreach (var p in _products)
            {
                WhatProduct whatProduct = new WhatProduct();
                whatProduct.ProductID = p.ProductId;
                // Takes 24 characters starting 25 from the end, which drops the last character.
                // For example, a 40-character description yields indices 15 through 38.
                whatProduct.Description = p.Description.Substring(p.Description.Length - 25, 24);
                whatProduct.Price = p.Price;

                lstReturn.Add(whatProduct);
            }

            return lstReturn;
        }

        /// <summary>
        /// Starts the store purchase flow for each loaded product whose ID matches; the result
        /// arrives through ActivityResult.
        /// </summary>
        public void BuyProduct(string productToBuy)
        {
            if (_products.Count > 0)
            {
                foreach (var p in _products)
                {
                    if (p.ProductId.CompareTo(productToBuy) == 0)
                    {
                        _serviceConnection.BillingHandler.BuyProduct(p);
                    }
                }
            }
            else if (_DeveloperBilling)
            {
                // Only in development, will grant no matter which product
                var p = new Xamarin.InAppBilling.Purchase();
                // This local entry is replaced the next time RestorePurchases reads purchases from
                // the store.
                p.ProductId = "DebugProduct";
                _purchases.Add(p);

                var prefs = PreferenceManager.GetDefaultSharedPreferences(_appContext);
                var editor = prefs.Edit();
                // Sets the flag that HasAppBeenPurchased reads, without any store involvement.
                editor.PutBoolean("AppPurchase", true);
                editor.Apply();
            }
        }

        /// <summary>
        /// The cached list is not changed. For every matching purchase, the flag is cleared even
        /// when the store call is skipped because no connection exists.
        /// </summary>
        public void ConsumePurchase(string purchaseToConsume)
        {
            foreach (var p in _purchases)
            {
                if (p.ProductId.CompareTo(purchaseToConsume) == 0)
                {
                    if (_serviceConnection != null)
                    {
                        _serviceConnection.BillingHandler.ConsumePurchase(p);
                    }

                    var prefs = PreferenceManager.GetDefaultSharedPreferences(_appContext);
                    var editor = prefs.Edit();
                    editor.PutBoolean("AppPurchase", false);
                    editor.Apply();
                }
            }
        }

        /// <summary>
        /// Returns the test product ID that is used with developer billing.
        /// </summary>
        public string DebugProduct()
        {
            return "android.test.purchased"; // Debug product
        }

        /// <summary>
        /// Gives the product ID to pass to BuyProduct: the test ID in developer mode, otherwise the
        /// ID supplied to the constructor.
        /// </summary>
        public string UnlimitedAmountOfVideoClips()
        {
            // Prefer to return debug product
            if (_DeveloperBilling)
            {
                return "android.test.purchased"; // Debug product
            }

            return _InAppPurchaseID; // Real product
        }

        /// <summary>
        /// Must be called from the activity's OnActivityResult so the handler can finish a purchase
        /// started by BuyProduct. It then refreshes the purchases and the flag.
        /// </summary>
        public void ActivityResult(int requestCode, Result resultCode, Intent data)
        {
            _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);

            // Update purchases with any changes
            RestorePurchases();
        }

        /// <summary>
        /// Started from OnConnected without being awaited. If the query throws, the exception is
        /// swallowed, so _products keeps its previous value and RestorePurchases is skipped.
        /// </summary>
        private async Task GetInventory()
        {
            // Query for products and purchases include some test items
            try
            {
                // Query for products
                if (_DeveloperBilling)
                {
                    // Query for products
                    _products = await _serviceConnection.BillingHandler.QueryInventoryAsync(new List<string> {
                        "android.test.purchased",
                        "android.test.canceled",
                        "android.test.refunded",
                        "android.test.item_unavailable"                        
                    }, ItemType.Product);
                }
                else
                {
                    // The single real product that is queried outside developer mode.
                    _products = await _serviceConnection.BillingHandler.QueryInventoryAsync(new List<string> {
                        "unlimited_amount_of_video_clips"
                    }, ItemType.Product);
                }

                // Keeps _products non-null so that the Count and foreach in BuyProduct and
                // GetProducts work.
                if (_products == null)
                {
                    _products = new List<Product>();
                }

                // Restore any purchases
                RestorePurchases();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the number of owned purchases. It returns 0 when the store gives null, and 1 in
        /// developer mode when no handler exists yet; that early path leaves the flag untouched.
        /// </summary>
        public int RestorePurchases()
        {
            if (_DeveloperBilling && _serviceConnection.BillingHandler == null)
            {
                return 1;
            }
            // Update purchases
            _purchases = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product);

            // Update playing status
            var prefs = PreferenceManager.GetDefaultSharedPreferences(_appContext);
            var editor = prefs.Edit();

            // What if _purchases is null
            if (_purchases == null)
            {
                // On a null result the list is reset to empty and the method returns before Apply,
                // so the stored flag keeps its previous value.
                _purchases = new List<Purchase>();
                return 0;
            }
            else if (_purchases.Count > 0)
            {
                // Any owned product counts as purchased.
                editor.PutBoolean("AppPurchase", true);
            }
            else
            {
                editor.PutBoolean("AppPurchase", false);
            }
            editor.Apply();

            return _purchases.Count;
        }

        /// <summary>
        /// Returns true while fewer than 30 whole days have passed since the stored install date.
        /// For example, 29 days and 23 hours gives Days = 29, which is true; 30 days is false. With
        /// no stored date it returns false.
        /// </summary>
        public bool IsDemoPeriod()
        {
            bool Project_DemoRunning = false;

            var prefs = PreferenceManager.GetDefaultSharedPreferences(_appContext);
            var date = prefs.GetString("InstallDate", string.Empty);
            if (!string.IsNullOrEmpty(date))
            {
                int days = (DateTime.Now - DateTime.Parse(date)).Days;
                if (days < 30)
                {
                    Project_DemoRunning = true;
                }
            }

            return Project_DemoRunning;
        }

        /// <summary>
        /// Reads the cached flag and defaults to false if the flag was never written.
        /// </summary>
        public bool HasAppBeenPurchased()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(_appContext);
            return prefs.GetBoolean("AppPurchase", false);
        }
    }
}
