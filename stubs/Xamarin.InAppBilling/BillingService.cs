// Stand-in for play.billing.v3.BillingService (Google Play in-app billing v3 component): the app's
// connection to Google Play billing. There is no store here, so it answers as for a user who has
// paid nothing: no product is owned, product listings carry a price, and a purchase flow ends
// without a purchase (cancelled).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace play.billing.v3
{
    public class BillingService : IDisposable
    {
        internal const string MessageOk = "OK";

        /// <summary>
        /// The price every product is listed with.
        /// </summary>
        private const string ListedPrice = "€9.99";

        /// <summary>
        /// Google Play's reserved test product that always answers "item unavailable".
        /// </summary>
        private const string SkuItemUnavailable = "android.test.item_unavailable";

        private readonly IPlayListener listener;
        private bool connected;

        public BillingService(Context context, IPlayListener listener, string publicKey)
        {
            this.listener = listener;
            CurrentInventory = new Inventory();
        }

        /// <summary>
        /// The purchases the app has cached; the store owns none for this user, so it stays empty.
        /// </summary>
        public Inventory CurrentInventory { get; private set; }

        /// <summary>
        /// Binds to the store; it is always reachable, so the task gives true.
        /// </summary>
        public Task<bool> Connect()
        {
            connected = true;
            listener.Connected();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sends a request to the store; the task gives the request's response.
        /// </summary>
        public Task<TResponse> SendRequest<TResponse>(Request<TResponse> request)
            where TResponse : Response
        {
            return Task.FromResult(request.Execute(this));
        }

        /// <summary>
        /// Takes the result of the store's purchase activity; the stand-in never starts one, so no
        /// result is its own (false).
        /// </summary>
        public bool HandleActivityResult(int requestCode, int resultCode, Intent data)
        {
            return false;
        }

        public void Dispose()
        {
            if (connected)
            {
                connected = false;
                listener.Disconnected();
            }
        }

        internal Response ExecuteBuy(Buy buy)
        {
            if (buy.Sku == SkuItemUnavailable)
            {
                return new Response(false, "Item unavailable");
            }
            // Nobody pays in the store's purchase dialog, so the flow ends as the user's cancel.
            return new Response(false, "User canceled");
        }

        internal Response ExecuteConsume(ConsumePurchase consume)
        {
            return new Response(false, "Item not owned");
        }

        internal PurchasesResponse ExecuteGetPurchases(GetPurchases request)
        {
            return new PurchasesResponse(new List<Purchase>());
        }

        internal SkuDetailsResponse ExecuteGetSkuDetails(GetSkuDetails request)
        {
            var details = request.Skus
                .Where(sku => !string.IsNullOrEmpty(sku))
                .Select(sku => new SkuDetails(ListedPrice))
                .ToList();
            return new SkuDetailsResponse(details);
        }
    }
}
