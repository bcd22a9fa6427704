/*
 * Path helpers for moving files between a local tree written with backslashes and a remote tree
 * whose separator is the first character of a configured string. GetRoot picks the drive-like,
 * prefixed or server-style root of a path. ToRemotePath and ToLocalPath cut a known root off a
 * path, graft the rest onto the other side's root and switch separators. GetParentPath and
 * GetAncestorPaths walk up a path, and MasksToRegex folds a delimited list of masks into one
 * pattern that later calls can extend.
 */
namespace Talnotix.Tools.DataTransfer.Utilities
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;


    static class PathExtensions
    {
        /// <summary>
        /// The separator is the first character of SelectConsumer(2386), and the whole string is
        /// the root entry that GetAncestorPaths starts from.
        /// </summary>
        private static readonly char _Separator = Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(2386)[0];
        private static readonly char[] m_SplitSeparators = new[] { _Separator };
        /// <summary>
        /// Only GetAncestorPaths splits on the remote separator alone; the other methods accept
        /// either it or a backslash.
        /// </summary>
        private static readonly char[] m_AllSeparators = new[] { _Separator, '\\' };
        private static readonly string[] _RootSegments = { Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(2386) };

        /// <summary>
        /// 返回路径的第一个节点。在和UI交互的时候，UI只需要显示盘符，不需要显示路径的其他部分。
        /// </summary>
        public static string GetRoot(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return null;
            }

            // A colon that is neither first nor last marks a drive-like root, while a colon at
            // index 0 or at the end reaches the exception below.
            int i = v.IndexOf(':');
            if (i > 0 && i != v.Length - 1)
            {
                // Up to four characters before the colon count as a drive name, so "C:\x" gives i
                // = 1 and returns "C:" plus SelectConsumer(12616); a longer prefix gets that
                // suffix only when v starts with SelectConsumer(12622).
                bool isStart = i > 4;
                return v.Substring(0, i + 1) + (isStart ? (v.StartsWith(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12622), StringComparison.Ordinal) ? Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616) : "") : Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616));
            }

            if (i < 0)
            {
                int firstSepIdx = v.IndexOfAny(m_AllSeparators);
                // Without a colon, only paths that begin with a separator are accepted, and a
                // relative name such as "a\b" falls through to the exception.
                if (firstSepIdx == 0)
                {
                    // A lone leading separator returns SelectConsumer(12616), while two leading
                    // separators start a server-style root.
                    if (v.Length == 1 || v.IndexOfAny(m_AllSeparators, 1) != 1)
                    {
                        return Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616);
                    }

                    // For "\\srv\share\dir" the separator after the server is at 5 and the next at
                    // 11, so "\\srv\share" is returned; with fewer segments the whole path is
                    // returned.
                    firstSepIdx = v.IndexOfAny(m_AllSeparators, 2);
                    if (firstSepIdx < 0)
                    {
                        return v;
                    }

                    firstSepIdx = v.IndexOfAny(m_AllSeparators, firstSepIdx + 1);
                    if (firstSepIdx >= 0)
                    {
                        return v.Substring(0, firstSepIdx);
                    }

                    return v;
                }
            }

            throw new InvalidOperationException(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12632) + v + Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(11096));
        }

        public static string ToRemotePath(string path, string basePath, string destination)
        {
            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentException(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12696));
            }

            // The prefix match ignores case, so basePath may differ from path in case. Its length is
            // still what gets cut off.
            if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12766));
            }

            string ns = path.Substring(basePath.Length);
            // The relative part is made to start with SelectConsumer(12616), including when
            // basePath already ended at a separator, so it always joins onto destination with that
            // prefix.
            if (!ns.StartsWith(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616), StringComparison.Ordinal))
            {
                ns = Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616) + ns;
            }

            // Backslashes in the relative part are changed to the configured separator. The destination
            // part is left as it was given.
            return destination + ns.Replace('\\', _Separator);
        }

        public static string GetParentPath(string path, char selection)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // Either separator counts here. A path with none, such as a bare name, gives null, and
            // null or empty input comes back unchanged.
            int lastSepIdx = path.LastIndexOfAny(m_AllSeparators);
            if (lastSepIdx < 0)
            {
                return null;
            }

            path = path.Substring(0, lastSepIdx);
            // A cut that leaves only a drive such as "C:" gets selection appended, so with
            // selection '\\' "C:\file" yields "C:\", and "C:\" yields itself.
            if (path.Length > 1 && path[path.Length - 1] == ':')
            {
                path += selection;
            }

            // All separators are rewritten to selection only when it is one of the two known
            // separators; any other selection leaves them as found.
            if (selection == _Separator)
            {
                return path.Replace('\\', _Separator);
            }

            if (selection == '\\')
            {
                return path.Replace(_Separator, '\\');
            }

            return path;
        }

        public static string[] GetAncestorPaths(this string path)
        {
            // Empty segments are dropped, so doubled or trailing separators add no entries.
            var arr = path.Split(m_SplitSeparators, StringSplitOptions.RemoveEmptyEntries);
            var builder = new StringBuilder(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(2386));
            // The result is the root string followed by one cumulative path per segment: segments
            // a and b give root, root+a, root+a+separator+b. The lambda mutates the shared
            // builder, so it relies on ToArray enumerating once and in order.
            return _RootSegments.Concat(arr.Select((p, i) =>
            {
                builder.Append(p);
                string path2 = builder.ToString();
                builder.Append(_Separator);
                return path2;
            })).ToArray();
        }

        public static string ToLocalPath(this string remotePath, string localRoot, string remoteRoot)
        {
            // An empty localRoot throws first; remoteRoot is then matched as a case-insensitive
            // prefix and its length is cut off.
            if (string.IsNullOrEmpty(localRoot))
            {
                throw new ArgumentException(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12820));
            }

            if (!remotePath.StartsWith(remoteRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12880));
            }

            // The remainder after remoteRoot is turned into backslash form before it is joined onto localRoot.
            string ns = remotePath.Substring(remoteRoot.Length).Replace(_Separator, '\\');

            // An remotePath equal to remoteRoot maps to null, not to localRoot itself.
            if (string.IsNullOrEmpty(ns))
            {
                return null;
            }

            if (!ns.StartsWith(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616), StringComparison.Ordinal))
            {
                ns = Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616) + ns;
            }

            // This avoids a doubled separator when localRoot already ends with one.
            if (localRoot.EndsWith(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12616), StringComparison.Ordinal))
            {
                // Exactly one trailing character of localRoot is dropped before ns, which already
                // starts with that string, is appended.
                return localRoot.Substring(0, localRoot.Length - 1) + ns;
            }

            return localRoot + ns;
        }

        public static string GetName(this string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        public static string MasksToRegex(string masks, string pattern = "")
        {
            // The same SelectConsumer(12944) string splits the prior pattern and the masks and
            // joins the final list, so one call's output can be passed back as pattern to add more
            // masks.
            string[] lowest = new string[] { Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12944) };
            // Existing entries in pattern are unwrapped from the outer delimiters and split so that
            // new terms can be appended and the result rebuilt as a single pattern.
            var list = new System.Collections.Generic.List<string>(pattern
                .Replace(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12950), "")
                .Replace(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12958), "")
                .Split(lowest, StringSplitOptions.RemoveEmptyEntries));
            // Null, empty or whitespace-only masks add no terms, and an empty pattern starts an
            // empty list, so both empty yields only the two wrapping strings.
            if (!string.IsNullOrWhiteSpace(masks))
            {
                // Each term is regex-escaped masks. The following replaces then turn the escaped
                // forms of selected characters back into pattern syntax.
                list.AddRange(masks.Split(lowest, StringSplitOptions.RemoveEmptyEntries).Select(w => Regex.Escape(w)
                        .Replace(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(19314), Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(19322))
                        .Replace(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(19330), Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(1042))));
            }

            // The terms are wrapped again in the same two strings that were stripped from pattern
            // above.
            return Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12950) + string.Join(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12944), list) + Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12958);
        }
    }
}
