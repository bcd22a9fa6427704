/*
 * Display helpers for the transfer UI. One shortens a byte count to a whole number of bytes, KiB,
 * MiB or GiB with a unit string. A one-way converter breaks a path into indented lines at each
 * slash or backslash. A lookup climbs the visual tree to the nearest ancestor of a given type.
 */
namespace Talnotix.Tools.DataTransfer.Utilities
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    // Byte-related utility methods.
    public static class ReadableFileSizeExtensions
    {
        public const long KiB = 1024;
        public const long MiB = KiB * KiB;
        public const long GiB = MiB * KiB;

        public static string ToReadableFileSize1024(this long fileSize)
        {
            // Division truncates, so 1536 bytes gives 1 with the KiB unit and 1048575 gives 1023;
            // negative sizes fall into this first branch.
            if (fileSize < KiB)
            {
                return fileSize + Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(13030);
            }

            if (fileSize < MiB)
            {
                return fileSize / KiB + Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(13038);
            }

            if (fileSize < GiB)
            {
                return fileSize / MiB + Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(13048);
            }

            return fileSize / GiB + Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(13058);
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class ReadablePathConverter : IValueConverter
    {
        private static readonly char[] m_Separators = { '/', '\\' };

        private static string WrapPath(string param)
        {
            if (string.IsNullOrEmpty(param))
            {
                return param;
            }

            var sb = new StringBuilder((int)(param.Length * 1.25));
            int tab = 1;

            int startIdx = 0;
            // The search starts at 1 so that a leading separator alone does not break the path,
            // and a path with no later separator comes back unchanged.
            int idx = param.IndexOfAny(m_Separators, 1);
            if (idx < 0)
            {
                return param;
            }

            // Each piece keeps its separator and is followed by a new line indented one space
            // deeper than the last, so "C:\a\b" becomes "C:\", " a\" and "  b".
            while (idx >= 0)
            {
                sb.Append(param.Substring(startIdx, idx - startIdx + 1));
                sb.Append(Environment.NewLine);
                sb.Append(new string(' ', tab++));
                startIdx = idx + 1;
                idx = param.IndexOfAny(m_Separators, startIdx);
                if (idx < 0)
                {
                    sb.Append(param.Substring(startIdx + (idx == param.Length - 1 ? 1 : 0)));
                }
            }

            // TrimEnd drops the line break and indent left behind when the path ends with a
            // separator.
            return sb.ToString().TrimEnd();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return WrapPath(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the display direction is supported.
            throw new NotSupportedException(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(12976));
        }
    }

    /// <summary>
    /// This class shares the WPF helper's name, so inside this namespace the framework class must
    /// be called by its full name.
    /// </summary>
    public static class VisualTreeHelper
    {
        /// <summary>
        /// 获取递归向上匹配到目标类型的第一个 UIElement 控件，并强制转型到目标对象。
        /// </summary>
        /// <param name="control">方法调用对象。</param>
        public static T GetParentControl<T>(this DependencyObject control) where T : class
        {
            // The search begins at the parent, so control itself is never returned even when it is
            // a T, and reaching the top of the tree gives null.
            while (true)
            {
                var parent = System.Windows.Media.VisualTreeHelper.GetParent(control);
                if (parent == null)
                {
                    return null;
                }

                if (parent is T p)
                {
                    return p;
                }

                control = parent;
            }
        }
    }
}
