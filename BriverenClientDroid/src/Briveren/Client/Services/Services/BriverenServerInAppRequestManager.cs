/*
 * Reports a completed in-app purchase to the server as a synchronous form-urlencoded POST. The
 * request carries the session token, installation id, purchase fields and an HMAC over four of
 * them, made with SharedConstants.InAppPrivateKey. The response body is read and discarded:
 * reaching the end without an exception is the only success signal. Any exception while sending or
 * reading ends in a toast, and nothing is retried.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Android.Widget;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Briveren.Web;

namespace Briveren.Client.Services.Services
{
    /// <summary>
    /// Reports in-app purchases to the server, which updates the account's billing.
    /// </summary>
    public static class BriverenServerInAppRequestManager
    {
        /// <summary>
        /// Posts the purchase to the server's in-app purchase address; the request is signed with
        /// the in-app key. A failed report shows a toast.
        /// </summary>
        public static void InAppItemPurchased(int purchasedOnSutc, int subscriptionPlan, string productCode, BillingGateway billingGateway, string purchaseId, string purchaseData)
        {
            var session = AppEnvironmentService.Instance.CurrentSession;
            // Without a current session, nothing is sent and no toast is shown.
            if (session == null)
                return;

            var installationId = AppEnvironmentService.Instance.InstallationId;
            // The hashed input is colon-joined. For example, token "t", installation "i", time 100
            // and purchase "p" give "t:i:100:p". Plan, product code, gateway and purchase data are
            // not part of the hash.
            var input = string.Format("{0}:{1}:{2}:{3}", session.SessionToken, installationId, purchasedOnSutc, purchaseId);
            var requestHash = ConvertExtensions.ToHashHmac(input, SharedConstants.InAppPrivateKey);

            // Product code, purchase id and purchase data are URL-escaped, with null sent as
            // empty. The token, installation id, numbers and hash go in as they are, and the
            // gateway is sent as its integer value.
            var body = string.Format("sessionToken={0}&installationId={1}&purchasedOnSutc={2}&subscriptionPlan={3}&productCode={4}&billingGateway={5}&purchaseId={6}&purchaseData={7}&requestHash={8}",
                session.SessionToken, installationId, purchasedOnSutc, subscriptionPlan, Uri.EscapeDataString(productCode ?? string.Empty),
                (int)billingGateway, Uri.EscapeDataString(purchaseId ?? string.Empty), Uri.EscapeDataString(purchaseData ?? string.Empty), requestHash);

            // Creating the request sits outside the try, so a failure here is not turned into a
            // toast.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Constants.InAppPurchaseReceivedUrl);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = WebRequestMethods.Http.Post;

            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws WebException for error HTTP statuses, so a server-side
                // rejection also lands in the catch and shows the toast.
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                Toast.MakeText(global::Android.App.Application.Context, "Problem with reporting the purchase.", ToastLength.Long).Show();
            }
        }
    }
}
