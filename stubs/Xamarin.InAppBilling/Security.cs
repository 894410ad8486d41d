// Stand-in for play.billing.v3.Security (Google Play in-app billing v3 component): the check of the
// store's signature on purchase data.
namespace play.billing.v3
{
    public static class Security
    {
        /// <summary>
        /// Whether purchase data must carry a valid store signature. Kept as set; the stand-in
        /// owns no purchase, so there is no store signature to check.
        /// </summary>
        public static bool ExpectSignature { get; set; }
    }
}
