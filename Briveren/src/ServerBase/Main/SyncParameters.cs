/*
 * Holds integer sync parameters keyed by integer, with a lookup that falls back to zero and an
 * update that inserts or replaces.
 */
using System.Collections.Generic;

namespace Briveren.ServerBase.Main
{
    public class SyncParameters
    {
        #region Constructor and Finalizer
        public SyncParameters() 
        {
            IntSyncParameters = new Dictionary<int, int>();
        }

        /// <summary>
        /// The given dictionary is stored by reference, so later Update calls also change the
        /// caller's dictionary.
        /// </summary>
        public SyncParameters(Dictionary<int, int> intSyncVersions)
        {
            this.IntSyncParameters = intSyncVersions;
        }
        #endregion

        #region Public Properties
        public Dictionary<int, int> IntSyncParameters { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// A missing key yields 0, so callers cannot tell a stored 0 from an absent key.
        /// </summary>
        public int GetIntParameter(int key)
        {
            if (IntSyncParameters.ContainsKey(key))
            {
                return IntSyncParameters[key];
            }
            return 0;
        }

        public void Update(int key, int value)
        {
            if (IntSyncParameters.ContainsKey(key))
            {
                IntSyncParameters[key] = value;
            }
            else
            {
                IntSyncParameters.Add(key, value);
            }
        }
        #endregion
    }   
}
