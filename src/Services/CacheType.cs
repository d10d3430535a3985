/*
 * An internal enum of four cache kinds; None is 0 and the default.
 */
namespace Fusion.MobileHealthFund.Core.Services
{
    enum CacheType
    {
        // None - no caching
        None,

        ShortLiveUser,

        LongLiveUser,

        System
    }
}
