// Stand-in for play.billing.v3.Purchase (Google Play in-app billing v3 component): an owned in-app
// product, with the purchase data as the store sends it (JSON).
namespace play.billing.v3
{
    public class Purchase
    {
        public string Sku { get; private set; }

        public string OrderId { get; private set; }

        /// <summary>
        /// The store's id of this purchase, used to consume it.
        /// </summary>
        public string PurchaseToken { get; private set; }

        /// <summary>
        /// The purchase data as JSON: orderId, packageName, productId, purchaseTime, purchaseState,
        /// purchaseToken.
        /// </summary>
        public string OriginalJson { get; private set; }
    }
}
