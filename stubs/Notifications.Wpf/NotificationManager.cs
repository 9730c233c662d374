// Stands in for Notifications.Wpf: INotificationManager/NotificationManager.Show and NotificationContent as 007 calls them.
// The message is shown in a small window of its own (the area name is not looked up) that closes when the time is up.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public interface INotificationManager
    {
        void Show(object content, string areaName = "", TimeSpan? expirationTime = null);
    }

    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }

    public class NotificationManager : INotificationManager
    {
        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null)
        {
            var notification = content as NotificationContent;
            var window = new Window
            {
                Title = notification?.Title ?? string.Empty,
                Content = new TextBlock { Text = notification?.Message ?? content?.ToString(), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) },
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 400,
                ResizeMode = ResizeMode.NoResize,
                ShowActivated = false,
                Topmost = true
            };
            var timer = new DispatcherTimer { Interval = expirationTime ?? TimeSpan.FromSeconds(5) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
        }
    }
}
