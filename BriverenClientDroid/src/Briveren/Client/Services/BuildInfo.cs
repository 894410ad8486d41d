using System;
using System.Linq;
using System.Reflection;
using Briveren.Data.General;

namespace Briveren.Client.Services
{
    /// <summary>
    /// Facts of this build of the app.
    /// </summary>
    public static class BuildInfo
    {
        private static readonly Store store = (Store)Enum.Parse(typeof(Store),
            typeof(BuildInfo).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Store").Value);

        /// <summary>
        /// The store this build is published in (the build property Store, GooglePlay by default).
        /// </summary>
        public static Store Store
        {
            get { return store; }
        }
    }
}
