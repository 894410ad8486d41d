namespace Briveren.Client.Droid.InAppPurchase.Samsung
{
    /// <summary>
    /// Payment modes of the in-app purchase service.
    /// </summary>
    public enum SamsungIapMode
    {
        /// <summary>
        /// Values are set explicitly, so reordering members does not change them.
        /// </summary>
        TestSuccess = 1,
        TestFail = -1,
        Commercial = 0
    }
}
