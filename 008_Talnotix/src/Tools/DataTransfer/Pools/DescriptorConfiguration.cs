namespace Talnotix.Tools.DataTransfer.Pools
{
    /// <summary>
    /// Stand-in for the hidden-string accessor of the DataTransfer tool: the string table is not part of the source,
    /// so each id answers the token "s" followed by the id.
    /// </summary>
    public static class DescriptorConfiguration
    {
        public static string SelectConsumer(int id)
        {
            return "s" + id;
        }
    }
}
