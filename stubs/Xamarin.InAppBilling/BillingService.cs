// Stand-in for play.billing.v3.BillingService (Google Play in-app billing v3 component): the app's
// connection to Google Play billing. There is no store here, so it answers as for a user who has
// paid nothing: no product is owned, product listings carry a price, and a purchase flow ends
// without a purchase (cancelled). Only a test's own call (TestPurchase) can make a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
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

        private const string ItemTypeInApp = "inapp";

        /// <summary>
        /// Google Play's reserved test product that always answers "item unavailable".
        /// </summary>
        private const string SkuItemUnavailable = "android.test.item_unavailable";

        private static readonly object storeLock = new object();
        private static readonly List<TestPurchaseRecord> testPurchases = new List<TestPurchaseRecord>();

        private readonly Context context;
        private readonly IPlayListener listener;
        private bool connected;

        public BillingService(Context context, IPlayListener listener, string publicKey)
        {
            this.context = context;
            this.listener = listener;
            PublicKey = publicKey;
            CurrentInventory = new Inventory();
        }

        /// <summary>
        /// The app's licence key from the store, kept as given.
        /// </summary>
        public string PublicKey { get; private set; }

        /// <summary>
        /// The purchases loaded with <see cref="GetPurchases"/> or bought with <see cref="Buy"/>.
        /// </summary>
        public Inventory CurrentInventory { get; private set; }

        /// <summary>
        /// Test hook: the user owns a purchase of <paramref name="sku"/> with
        /// <paramref name="orderId"/>. From now on GetPurchases returns it until it is consumed, and
        /// the next Buy of that sku succeeds with it. Normal runs never call this.
        /// </summary>
        public static void TestPurchase(string sku, string orderId)
        {
            lock (storeLock)
            {
                testPurchases.RemoveAll(p => p.Sku == sku);
                testPurchases.Add(new TestPurchaseRecord
                {
                    Sku = sku,
                    OrderId = orderId,
                    Token = Guid.NewGuid().ToString("N"),
                    Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                });
            }
        }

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
            Purchase purchase = null;
            lock (storeLock)
            {
                var record = testPurchases.FirstOrDefault(p => p.Sku == buy.Sku && !p.Bought);
                if (record != null)
                {
                    record.Bought = true;
                    purchase = ToPurchase(record);
                }
            }
            if (purchase != null)
            {
                CurrentInventory.AddPurchase(purchase);
                return new Response(true, MessageOk);
            }
            if (buy.Sku == SkuItemUnavailable)
            {
                return new Response(false, "Item unavailable");
            }
            // Nobody pays in the store's purchase dialog, so the flow ends as the user's cancel.
            return new Response(false, "User canceled");
        }

        internal Response ExecuteConsume(ConsumePurchase consume)
        {
            lock (storeLock)
            {
                int removed = testPurchases.RemoveAll(p => p.Token == consume.Purchase.PurchaseToken);
                return removed > 0 ? new Response(true, MessageOk) : new Response(false, "Item not owned");
            }
        }

        internal PurchasesResponse ExecuteGetPurchases(GetPurchases request)
        {
            var purchases = new List<Purchase>();
            if (request.ItemType == ItemTypeInApp)
            {
                lock (storeLock)
                {
                    purchases.AddRange(testPurchases.Select(ToPurchase));
                }
            }
            foreach (var purchase in purchases)
            {
                CurrentInventory.AddPurchase(purchase);
            }
            return new PurchasesResponse(purchases);
        }

        internal SkuDetailsResponse ExecuteGetSkuDetails(GetSkuDetails request)
        {
            var details = request.Skus
                .Where(sku => !string.IsNullOrEmpty(sku))
                .Select(sku => new SkuDetails(sku, ListedPrice))
                .ToList();
            return new SkuDetailsResponse(details);
        }

        private Purchase ToPurchase(TestPurchaseRecord record)
        {
            var json = JsonSerializer.Serialize(new
            {
                orderId = record.OrderId,
                packageName = context.PackageName,
                productId = record.Sku,
                purchaseTime = record.Time,
                purchaseState = 0,
                purchaseToken = record.Token
            });
            return new Purchase(record.Sku, record.OrderId, record.Token, json);
        }

        /// <summary>
        /// A purchase a test made; Bought once a Buy has returned it.
        /// </summary>
        private sealed class TestPurchaseRecord
        {
            public string Sku;
            public string OrderId;
            public string Token;
            public long Time;
            public bool Bought;
        }
    }
}
