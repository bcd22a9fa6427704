namespace Talnotix.Configurations
{
    /// <summary>
    /// Stand-in for the hidden-string accessor of the contracts: the string table is not part of the source, so each
    /// id answers the token "s" followed by the id.
    /// </summary>
    public static class MessageTokenConfig
    {
        public static string CheckProcess(int id)
        {
            return "s" + id;
        }
    }
}
