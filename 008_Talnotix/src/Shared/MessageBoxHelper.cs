/*
 * Shows a WPF message box over a hidden helper window. The window is created, moved off every
 * screen, shown, made topmost and activated, and then used as the box's owner. It is closed
 * whether the box returns or throws.
 */
namespace Talnotix.Shared
{
    using System.Windows;
    using System.Windows.Forms;
    using MessageBox = System.Windows.MessageBox;

    internal static class MessageBoxHelper
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            var window = new Window()
            {
                Width = 1,
                Height = 1,
                ShowInTaskbar = true,
                Title = caption
            };

            try
            {
                var v = SystemInformation.VirtualScreen;

                // Negates twice the virtual screen's far edges, so with right 1920 and bottom 1080
                // the window sits at (-3840, -2160).
                window.Left = -v.Right * 2;
                window.Top = -v.Bottom * 2;
                window.Show();
                window.Focus();
                window.Topmost = true;
                window.Activate();

                return MessageBox.Show(window, text, caption, buttons, icon);
            }
            finally
            {
                window.Close();
            }
        }
    }
}
