// Stand-in for play.billing.v3.SkuDetails (Google Play in-app billing v3 component): a product's
// store listing.
namespace play.billing.v3
{
    public class SkuDetails
    {
        internal SkuDetails(string productId, string price)
        {
            ProductId = productId;
            Price = price;
        }

        public string ProductId { get; private set; }

        /// <summary>
        /// The formatted price with its currency, e.g. "€9.99".
        /// </summary>
        public string Price { get; private set; }
    }
}
