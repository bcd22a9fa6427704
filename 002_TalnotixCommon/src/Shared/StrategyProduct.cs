namespace Talnotix.Shared
{
    /// <summary>
    /// Guard called at the start of several constructors; it checks nothing, like ConfigConfiguration.ResetBroadcaster.
    /// </summary>
    public static class StrategyProduct
    {
        public static void VerifyMerchant()
        {
        }
    }
}
