using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RenmeRia.Balloon
{
    /// <summary>
    /// A short notification in the corner of the screen next to the tray.
    /// </summary>
    public static class AppBarInfo
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Shows a small window, titled with the title, with the message at the bottom right of the
        /// work area (the screen less the taskbar); it closes itself after a few seconds. Any thread
        /// may call.
        /// </summary>
        public static void ShowNotificationWindow(string title, string message)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                Window window = new Window
                {
                    Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) },
                    Width = 280,
                    SizeToContent = SizeToContent.Height,
                    WindowStyle = WindowStyle.ToolWindow,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Title = title
                };
                window.Loaded += (s, e) =>
                {
                    Rect workArea = SystemParameters.WorkArea;
                    window.Left = workArea.Right - window.ActualWidth;
                    window.Top = workArea.Bottom - window.ActualHeight;
                };

                DispatcherTimer timer = new DispatcherTimer { Interval = ShowTime };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    window.Close();
                };

                window.Show();
                timer.Start();
            }));
        }
    }
}
