/*
 * Contract that takes a single parameterless handler, set as the cache event callback.
 */
using System;

namespace BRIBEVEL.Modules
{
    public interface ICrosspromo
    {
        void SetCacheEventHandler(Action handler);
    }
}
