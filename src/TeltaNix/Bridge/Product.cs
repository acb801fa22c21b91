/*
 * A serializable description of one in-app product: its id, type, price text, a user pref key that
 * defaults to empty, and an availableOnBlack flag.
 */
using System;

namespace TeltaNix.Bridge
{
    [Serializable]
    public class Product
    {
        public string productId;
        public ProductType productType;
        public string userPrefKey = string.Empty;
        public string price;
        public bool availableOnBlack;
    }
}
