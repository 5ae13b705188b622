// Stand-in for the host framework's dictionary (Zensaro.AnalysisApplication.Navigation) whose
// indexer answers a missing key with the default value instead of throwing.
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.Navigation
{
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Gets the value of the key, or the default value when the key is missing.
        /// </summary>
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                return TryGetValue(key, out value) ? value : default(TValue);
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
