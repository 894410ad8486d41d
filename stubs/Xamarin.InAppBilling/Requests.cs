// Stand-in for the requests and responses of play.billing.v3 (Google Play in-app billing v3
// component): each request is answered by the billing service with its response type.
using System.Collections.Generic;

namespace play.billing.v3
{
    /// <summary>
    /// A request to the store; <typeparamref name="TResponse"/> is its answer.
    /// </summary>
    public abstract class Request<TResponse>
        where TResponse : Response
    {
        protected Request(int requestId)
        {
            RequestId = requestId;
        }

        public int RequestId { get; private set; }

        internal abstract TResponse Execute(BillingService service);
    }

    /// <summary>
    /// Starts the store's purchase flow for a product.
    /// </summary>
    public class Buy : Request<Response>
    {
        public Buy(string sku, int requestId, string itemType, string developerPayload)
            : base(requestId)
        {
            Sku = sku;
        }

        public string Sku { get; private set; }

        internal override Response Execute(BillingService service)
        {
            return service.ExecuteBuy(this);
        }
    }

    /// <summary>
    /// Consumes an owned product, so it can be bought again.
    /// </summary>
    public class ConsumePurchase : Request<Response>
    {
        public ConsumePurchase(Purchase purchase, int requestId)
            : base(requestId)
        {
        }

        internal override Response Execute(BillingService service)
        {
            return service.ExecuteConsume(this);
        }
    }

    /// <summary>
    /// Loads the products of a type ("inapp") the user owns.
    /// </summary>
    public class GetPurchases : Request<PurchasesResponse>
    {
        public GetPurchases(string itemType, int requestId)
            : base(requestId)
        {
        }

        internal override PurchasesResponse Execute(BillingService service)
        {
            return service.ExecuteGetPurchases(this);
        }
    }

    /// <summary>
    /// Loads the store listings of products.
    /// </summary>
    public class GetSkuDetails : Request<SkuDetailsResponse>
    {
        public GetSkuDetails(string itemType, int requestId, IList<string> skus)
            : base(requestId)
        {
            Skus = skus;
        }

        public IList<string> Skus { get; private set; }

        internal override SkuDetailsResponse Execute(BillingService service)
        {
            return service.ExecuteGetSkuDetails(this);
        }
    }

    public class Response
    {
        internal Response(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; private set; }

        /// <summary>
        /// The store's result text, e.g. "OK" or "User canceled".
        /// </summary>
        public string Message { get; private set; }
    }

    public class PurchasesResponse : Response
    {
        internal PurchasesResponse(IList<Purchase> purchasedItems)
            : base(true, BillingService.MessageOk)
        {
            PurchasedItems = purchasedItems;
        }

        public IList<Purchase> PurchasedItems { get; private set; }
    }

    public class SkuDetailsResponse : Response
    {
        internal SkuDetailsResponse(IList<SkuDetails> details)
            : base(true, BillingService.MessageOk)
        {
            Details = details;
        }

        public IList<SkuDetails> Details { get; private set; }
    }
}
