/*
 * Keeps a timed blacklist of provider ids, each with a stopwatch started on Add. An entry stays
 * blacklisted until its elapsed whole seconds reach the timeout passed to that call, and expired
 * entries are dropped during lookups.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace BRIBEVEL.Modules
{
    public class ProviderBlacklist
    {
        private const int DEFAULT_HARD_TIMEOUT = 600; //seconds
        private Dictionary<string, Stopwatch> blacklist;

        public ProviderBlacklist() { blacklist = new Dictionary<string, Stopwatch>(); }

        /// <summary>
        /// A still-blacklisted id keeps its original stopwatch, so re-adding does not extend it; an
        /// expired one gets a fresh timer.
        /// </summary>
        public void Add(string providerId, int hardTimeout = DEFAULT_HARD_TIMEOUT)
        {
            if (IsBlacklisted(providerId, hardTimeout)) return;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            blacklist[providerId] = stopWatch;
        }

        public void Remove(string providerId, int hardTimeout = DEFAULT_HARD_TIMEOUT)
        {
            if (!IsBlacklisted(providerId, hardTimeout)) return;

            blacklist.Remove(providerId);
        }

        public void Clear() { blacklist.Clear(); }

        public bool IsBlacklisted(string providerId, int hardTimeout = DEFAULT_HARD_TIMEOUT)
        {
            if (!blacklist.ContainsKey(providerId)) return false;

            // Integer division floors, so 599,999 ms gives 599 s and the entry stays blacklisted
            // under the 600 s default.
            long elapsedTime = blacklist[providerId].ElapsedMilliseconds / 1000;
            bool blacklisted = (elapsedTime >= hardTimeout);

            //remove from blacklist when exceeded hard timeout
            if (blacklisted)
            {
                AdsLogger.LogFormat("Removing provider [{0}] from blacklist. Hard timeout: {1}", providerId, hardTimeout);
                blacklist.Remove(providerId);
                return false;
            }

            return true;
        }
    }
}
