namespace Talnotix.Common.Watchers
{
    /// <summary>
    /// Stand-in for the hidden-string accessor of this library: the string table is not part of the source, so each
    /// id answers the token "s" followed by the id.
    /// </summary>
    public static class MapperSchemaWatcher
    {
        public static string EnableService(int id)
        {
            return "s" + id;
        }
    }
}
