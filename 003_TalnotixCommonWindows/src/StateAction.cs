/*
 * Five int values counting up from 0: Ignore, Verify, Close, AutoCache, AutoCacheFlush.
 */
namespace Talnotix.Common.Windows
{
    public enum StateAction : int
    {
        Ignore = 0,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }
}
