namespace MelroLix
{
    /// <summary>
    /// A purchase as the store reports it; PurchaseDate is the local date and time as text.
    /// </summary>
    public class WhatPurchase
    {
        public string ProductID { get; set; }
        public string OrderID { get; set; }
        public string PurchaseDate { get; set; }
    }
}
