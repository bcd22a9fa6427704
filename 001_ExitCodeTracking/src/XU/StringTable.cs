using System;

namespace XU
{
    /// <summary>
    /// Stand-in for the hidden-string accessor: the table is not part of the source, so each id answers
    /// the token "s" followed by the id.
    /// </summary>
    static class StringTable
    {
        public static String ir(Int32 id)
        {
            return "s" + id;
        }
    }
}
