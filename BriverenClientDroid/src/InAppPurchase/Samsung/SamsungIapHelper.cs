/*
 * Runs in-app purchases through Samsung's IAP service using static state. Init stores the activity
 * and mode and binds the service. The connection then calls LoadItems or ReportNotBound, and
 * IsBound and Service are set through their public setters. LoadItems initialises the service,
 * parses each product's JSON and raises OnItemReceived for it. Purchase needs a bound service and
 * a prior Init; its result must be forwarded by the host activity's OnActivityResult. Progress and
 * message events let the UI show a spinner and errors.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Briveren.Data.General;
using Com.Sec.Android.Iap;

namespace Briveren.Client.Droid.InAppPurchase.Samsung
{
    /// <summary>
    /// In-app purchases through Samsung's IAP service: binds the service, lists the plan products
    /// and runs a purchase through Samsung's payment screen.
    /// </summary>
    public static class SamsungIapHelper
    {
        public const string IapServiceAction = "com.sec.android.iap.service.iapService";
        public const string IapPackageName = "com.sec.android.iap";
        public const string PaymentActivityName = "com.sec.android.iap.activity.PaymentMethodListActivity";
        /// <summary>
        /// Any activity result with this code is treated as a payment result, so the host activity
        /// must not use 1 for other requests.
        /// </summary>
        public const int PurchaseRequestCode = 1;

        private const int StatusSuccess = 0;
        private const string ItemTypeAll = "10";

        /// <summary>
        /// Set by Init and read by Purchase and LoadItems; until Init runs, activity is null and
        /// Purchase reports the service as unavailable.
        /// </summary>
        private static Activity activity;
        private static SamsungIapMode mode;

        public delegate void OnItemPurchasedHandler();
        public delegate void OnItemReceivedHandler(string itemId, string title, string itemPriceText, string description);
        public delegate void OnProgressHandler();
        public delegate void OnInAppPurchaseMessageHandler(string message);

        public static event OnItemPurchasedHandler OnItemPurchased;
        public static event OnItemReceivedHandler OnItemReceived;
        public static event OnProgressHandler OnProgressStarted;
        public static event OnProgressHandler OnProgressFinished;
        public static event OnInAppPurchaseMessageHandler OnInAppPurchaseMessage;

        /// <summary>
        /// Set by the service connection while Samsung's IAP service is bound.
        /// </summary>
        public static bool IsBound { get; set; }

        public static IAPConnector Service { get; set; }

        /// <summary>
        /// Binds Samsung's IAP service and, once bound, lists the plan products. Where the service
        /// is not installed, it reports that it is not bound.
        /// </summary>
        public static void Init(Activity purchaseActivity, SamsungIapMode iapMode)
        {
            activity = purchaseActivity;
            mode = iapMode;

            // Each end of LoadItems, and ReportNotBound through ReportMessage, raises
            // OnProgressFinished to close this progress.
            FireProgressStarted();

            var intent = new Intent(IapServiceAction);
            var connection = new SamsungServiceConnection(LoadItems, ReportNotBound);
            // BindService returns false when no installed service handles the action, for example
            // on a device without Samsung's IAP app.
            if (!purchaseActivity.BindService(intent, connection, Bind.AutoCreate))
            {
                ReportNotBound();
            }
        }

        /// <summary>
        /// Opens Samsung's payment screen for the product; the result comes back through
        /// <see cref="OnActivityResult"/>.
        /// </summary>
        public static void Purchase(string itemId)
        {
            // Fails when the connection never set IsBound, or when ReportNotBound cleared it, or
            // when Init has not run.
            if (!IsBound || activity == null)
            {
                ReportNotBound();
                return;
            }

            var intent = new Intent();
            intent.SetClassName(IapPackageName, PaymentActivityName);
            intent.PutExtra("THIRD_PARTY_NAME", activity.PackageName);
            intent.PutExtra("ITEM_GROUP_ID", SharedConstants.SamsungInAppGroupId);
            intent.PutExtra("ITEM_ID", itemId);
            activity.StartActivityForResult(intent, PurchaseRequestCode);
        }

        /// <summary>
        /// Completes a purchase when Samsung's payment screen returns with success.
        /// </summary>
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != PurchaseRequestCode)
                return;

            // A missing STATUS_CODE defaults to -1, so only an explicit success status counts as a
            // purchase.
            if (resultCode == Result.Ok && data != null && data.GetIntExtra("STATUS_CODE", -1) == StatusSuccess)
            {
                if (OnItemPurchased != null)
                    OnItemPurchased();
            }
            else if (OnInAppPurchaseMessage != null)
            {
                // The ?? operator binds tighter than ?:, so with data present the message is
                // ERROR_STRING, falling back to "Purchase cancelled." when that is null.
                OnInAppPurchaseMessage(data == null ? "Purchase cancelled." : data.GetStringExtra("ERROR_STRING") ?? "Purchase cancelled.");
            }
        }

        private static void LoadItems()
        {
            // Uses Service without a null check, so the connection must set Service before it
            // calls LoadItems.
            var init = Service.Init((int)mode);
            if (init == null || init.GetInt("STATUS_CODE", -1) != StatusSuccess)
            {
                // When the service answers with a failure, the message is its ERROR_STRING, which
                // may itself be null.
                ReportMessage(init == null ? "Samsung in-app purchase is not available." : init.GetString("ERROR_STRING"));
                return;
            }

            // The numbers 1 and 15 bound the range of products requested, so at most that window
            // of the group's products is listed.
            var list = Service.GetItemList((int)mode, activity.PackageName, SharedConstants.SamsungInAppGroupId, 1, 15, ItemTypeAll);
            IList<string> items = list == null ? null : list.GetStringArrayList("RESULT_LIST");
            if (items != null)
            {
                foreach (var item in items)
                {
                    var fields = ParseItem(item);
                    // Every listed product is raised, and any field missing from its JSON arrives
                    // as an empty string.
                    if (OnItemReceived != null)
                        OnItemReceived(Field(fields, "mItemId"), Field(fields, "mItemName"), Field(fields, "mItemPriceString"), Field(fields, "mItemDesc"));
                }
            }

            // Raised even when the list is null or empty, which leaves the UI with no products and
            // no message.
            FireProgressFinished();
        }

        /// <summary>
        /// Reads the flat JSON object of one product ("name":"value" pairs).
        /// </summary>
        private static Dictionary<string, string> ParseItem(string json)
        {
            var fields = new Dictionary<string, string>();
            // Braces and spaces are trimmed, then the text is split on commas and each pair on its
            // first colon only, so values keep their own colons. A comma inside a value cuts it
            // short: {"mItemName":"Gold, big"} gives mItemName = Gold, and the colon-less rest "
            // big" is dropped. A repeated key keeps its last value.
            foreach (var pair in json.Trim('{', '}', ' ').Split(','))
            {
                var parts = pair.Split(new[] { ':' }, 2);
                if (parts.Length == 2)
                    fields[parts[0].Trim(' ', '"')] = parts[1].Trim(' ', '"');
            }
            return fields;
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static void ReportNotBound()
        {
            // Cleared here so that a later Purchase reports the service as unavailable instead of
            // starting the payment screen.
            IsBound = false;
            ReportMessage("Samsung in-app purchase is not available on this device.");
        }

        private static void ReportMessage(string message)
        {
            FireProgressFinished();
            if (OnInAppPurchaseMessage != null)
                OnInAppPurchaseMessage(message);
        }

        private static void FireProgressStarted()
        {
            if (OnProgressStarted != null)
                OnProgressStarted();
        }

        private static void FireProgressFinished()
        {
            if (OnProgressFinished != null)
                OnProgressFinished();
        }
    }
}
