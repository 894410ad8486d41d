// Stand-in for play.billing.v3.SkuDetails (Google Play in-app billing v3 component): a product's
// store listing.
namespace play.billing.v3
{
    public class SkuDetails
    {
        internal SkuDetails(string price)
        {
            Price = price;
        }

        /// <summary>
        /// The formatted price with its currency, e.g. "€9.99".
        /// </summary>
        public string Price { get; private set; }
    }
}
