namespace Talnotix.Core.Client.Polices
{
    /// <summary>
    /// Stand-in for the hidden-string accessor of the Core client (routes, header names): the string table is not
    /// part of the source, so each id answers the token "s" followed by the id.
    /// </summary>
    public static class SetterManager
    {
        public static string StopVisitor(int id)
        {
            return "s" + id;
        }
    }

    /// <summary>
    /// Guard called by the client's static constructor; it checks nothing, like ConfigConfiguration.ResetBroadcaster.
    /// </summary>
    internal static class DecoratorExceptionStatus
    {
        public static void PrintBroadcaster()
        {
        }
    }
}
