/*
 * Store-billing contract for listing products and purchases, buying, consuming and restoring them,
 * and checking the demo period and whether the app is bought.
 */
using System.Collections.Generic;

namespace MelroLix
{
    public interface IInAppBilling
    {
        string DebugProduct();

        string UnlimitedAmountOfVideoClips();
        void BuyProduct(string productID);
        void ConsumePurchase(string purchaseID);
        int RestorePurchases();
        IList<WhatPurchase> GetPurchases();
        IList<WhatProduct> GetProducts();

        bool IsDemoPeriod();
        bool HasAppBeenPurchased();
    }
}
