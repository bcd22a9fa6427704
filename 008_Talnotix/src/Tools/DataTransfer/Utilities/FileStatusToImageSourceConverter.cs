/*
 * Turns a file's transfer status into one of five status icons, which are loaded once per type
 * from LR resources. A status's numeric value is its index into the icon array, and the reverse
 * conversion casts an icon's index back to a status.
 */
namespace Talnotix.Tools.DataTransfer.Utilities
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using Talnotix.Tools.DataTransfer.Model;
    using Talnotix.Common.Windows;
    using Talnotix.Tools.DataTransfer.Properties;

    [ValueConversion(typeof(DataTransferFileStatus), typeof(ImageSource))]
    public class FileStatusToImageSourceConverter : IValueConverter
    {
        private static readonly ImageSource pendingIcon = LR.PendingFileIcon.ToImageSource();
        private static readonly ImageSource transferringIcon = LR.TransferringFileIcon.ToImageSource();
        private static readonly ImageSource _TransferredIcon = LR.TransferredFileIcon.ToImageSource();
        private static readonly ImageSource ignoredIcon = LR.IgnoredFileIcon.ToImageSource();
        private static readonly ImageSource m_FailedIcon = LR.FailedFileIcon.ToImageSource();
        /// <summary>
        /// Static initializers run in textual order, so the icons above are already built when this
        /// array takes them, and the array's order fixes which status maps to which icon.
        /// </summary>
        private static readonly ImageSource[] _StatusIcons = { pendingIcon, transferringIcon, _TransferredIcon, ignoredIcon, m_FailedIcon };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DataTransferFileStatus ds;

            if (value is DataTransferFileStatus sd)
            {
                ds = sd;
            }
            else
            {
                // Any value that is not a status, null included, gives no image.
                return null;
            }

            return _StatusIcons[(byte)ds];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An image that is not in the array gives index -1, which the unchecked cast turns
            // into byte 255.
            return unchecked((DataTransferFileStatus)(byte)Array.FindIndex(_StatusIcons, i => i == (value as ImageSource)));
        }
    }
}
