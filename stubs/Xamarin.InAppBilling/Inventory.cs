// Stand-in for play.billing.v3.Inventory (Google Play in-app billing v3 component): the purchases
// the app has cached; the billing stand-in owns none, so it stays empty.
using System.Collections.Generic;

namespace play.billing.v3
{
    public class Inventory
    {
        private readonly List<Purchase> purchases = new List<Purchase>();

        /// <summary>
        /// A copy of the cached purchases.
        /// </summary>
        public IList<Purchase> Purchases
        {
            get
            {
                lock (purchases)
                {
                    return purchases.ToArray();
                }
            }
        }

        /// <summary>
        /// Removes the cached purchase of a product (the store is not asked).
        /// </summary>
        public void ErasePurchase(string sku)
        {
            lock (purchases)
            {
                purchases.RemoveAll(p => p.Sku == sku);
            }
        }
    }
}
