// Stand-in for play.billing.v3.Purchase (Google Play in-app billing v3 component): an owned in-app
// product, with the purchase data as the store sends it (JSON).
namespace play.billing.v3
{
    public class Purchase
    {
        public string Sku { get; private set; }

        /// <summary>
        /// The purchase data as JSON: orderId, packageName, productId, purchaseTime, purchaseState,
        /// purchaseToken.
        /// </summary>
        public string OriginalJson { get; private set; }
    }
}
