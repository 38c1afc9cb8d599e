namespace MelroLix
{
    /// <summary>
    /// A product the store offers, with its price as the store formats it.
    /// </summary>
    public class WhatProduct
    {
        public string ProductID { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
    }
}
