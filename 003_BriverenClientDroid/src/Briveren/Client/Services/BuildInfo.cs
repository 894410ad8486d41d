using Briveren.Data.General;

namespace Briveren.Client.Services
{
    /// <summary>
    /// Facts of this build of the app.
    /// </summary>
    public static class BuildInfo
    {
        /// <summary>
        /// The store this build is published in.
        /// </summary>
        public static Store Store
        {
            get { return Store.GooglePlay; }
        }
    }
}
