using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using System;
using Windows.Foundation;
using Windows.UI.Popups;
using WinRT.Interop;

namespace PelroLor.Downloader.App.Helpers
{
    /// <summary>
    /// Helper methods for sending Windows Notifications
    /// </summary>
    public class NotificationHelper
    {
        /// <summary>
        /// Key under which a toast's activation arguments carry the connection id.
        /// </summary>
        public const string CONNECTIONID_ARG_NAME = "connectionId";


        /// <summary>
        /// Shows a modal Message Box with the given message text
        /// </summary>
        public static IAsyncOperation<IUICommand> ShowMessageAsync(string message)
        {
            var messagebox = new MessageDialog(message);

            // A WinUI desktop app must give MessageDialog an owner window handle before ShowAsync,
            // or showing the dialog fails.
            IntPtr hwnd = ((App)App.Current).GetNativeMainWindowHandle();

            /* Associate the MessageDialog with a Window handle */
            InitializeWithWindow.Initialize(messagebox, hwnd);

            return messagebox.ShowAsync();
        }


        /// <summary>
        /// Sends an AppNotification Toast message
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="message"></param>
        public static void SendToast(string subject, string message, string? connectionId = null)
        {
            // Subject becomes the first text line and message the second.
            var builder = new AppNotificationBuilder()
                .AddText(subject)
                .AddText(message);

            //Include ConnectionId argument if notification relates to a Connection
            if (!String.IsNullOrEmpty(connectionId))
                builder.AddArgument(CONNECTIONID_ARG_NAME, connectionId);

            var notification = builder.BuildNotification();

            AppNotificationManager.Default.Show(notification);
        }

    }
}
