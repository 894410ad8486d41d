/*
 * Asks the server to create a general expense category and vehicle services when they are missing.
 * Each request runs only when a session exists and the local repository has no matching attribute.
 * It signs the session token, installation id and current time with an HMAC and sends them as a
 * GET built from a URL template. On success it starts a manual sync; on any exception it shows a
 * toast and returns without syncing.
 */
using System;
using Android.App;
using Android.Widget;
using Briveren.Client.Services.Core;
using Briveren.Web;
using System.IO;
using System.Net;

namespace Briveren.Client.Services.Services
{
    public static class ApiRequestManager
    {
        /// <summary>
        /// The second request is made even if the first failed, and each success starts its own
        /// sync, so two missing attributes lead to two syncs.
        /// </summary>
        public static void UpgradeDataOnServerForOlderClients()
        {
            GeneralExpenseDefaultCategoryExpenseRequest();
            EnsureVehicleServicesRequest();
        }

        private static void GeneralExpenseDefaultCategoryExpenseRequest()
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
                return;

            // Check for General Expense Category Attribute
            if (BriverenRepositoryService.GetGeneralExpenseCategoryAttribute() != null)
                return;

            #region Obrotor API
            var session = AppEnvironmentService.Instance.CurrentSession;
            var accountId = session.AccountId;
            var installationId = AppEnvironmentService.Instance.InstallationId;
            var startDateSutc = Cyradex.Time.Now.ToString();
            // The same time string goes into both the signed input and the URL, so the signature
            // covers exactly the token, installation id and time sent, joined with colons.
            var input = string.Format("{0}:{1}:{2}", session.SessionToken, installationId, startDateSutc);
            var toHashHmac = ConvertExtensions.ToHashHmac(input, "HMAC_KEY_PLACEHOLDER");

            // The template receives the token, installation id, time and signature as arguments 0
            // to 3.
            var url = string.Format(Constants.GeneralExpenseDefaultCategoryExpenseRequestUrl, session.SessionToken, installationId, startDateSutc, toHashHmac);
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.ContentType = "text/json";
            request.Method = WebRequestMethods.Http.Get;
            string responseString = string.Empty;

            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    responseString = streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Any failure, including an error HTTP status that GetResponse raises as a
                // WebException, shows a long toast and skips the sync.
                Toast.MakeText(global::Android.App.Application.Context, "Problem with Expense Categories creation.", ToastLength.Long).Show();
                return;
            }

            #endregion
            AppEnvironmentService.Instance.DoManualSync();
        }

        private static void EnsureVehicleServicesRequest()
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
                return;

            // Check for Vehicle Service Attribute
            if (BriverenRepositoryService.GetVehicleServiceAttribute() != null)
                return;

            #region Obrotor API
            // Same steps as the expense category request, using the vehicle services URL template
            // and its own toast text on failure.
            var session = AppEnvironmentService.Instance.CurrentSession;
            var accountId = session.AccountId;
            var installationId = AppEnvironmentService.Instance.InstallationId;
            var startDateSutc = Cyradex.Time.Now.ToString();
            var input = string.Format("{0}:{1}:{2}", session.SessionToken, installationId, startDateSutc);
            var toHashHmac = ConvertExtensions.ToHashHmac(input, "HMAC_KEY_PLACEHOLDER");

            var url = string.Format(Constants.EnsureVehicleServicesRequestUrl, session.SessionToken, installationId, startDateSutc, toHashHmac);
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.ContentType = "text/json";
            request.Method = WebRequestMethods.Http.Get;
            string responseString = string.Empty;

            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    responseString = streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                Toast.MakeText(global::Android.App.Application.Context, "Problem with Vehicle Services creation.", ToastLength.Long).Show();
                return;
            }

            #endregion
            AppEnvironmentService.Instance.DoManualSync();
        }
    }
}
