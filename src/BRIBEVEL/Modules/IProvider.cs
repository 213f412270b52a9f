/*
 * Base contract for ad providers: a string Id, a settable Initialized flag, and an Initialize call
 * taking string lists keyed by string.
 */
using Ads = BRIBEVEL.Modules.Ads;
using System.Collections.Generic;

namespace BRIBEVEL.Modules
{
    public interface IProvider
    {
        void Initialize(Dictionary<string, List<string>> allPlacements);

        string Id
        {
            get;
        }

        bool Initialized
        {
            get;
            set;
        }
    }
}
