/*
 * Holds the app-wide list of connections on the download service and keeps it in step with the
 * service. The constructor hooks ServiceFailed and starts three requests without awaiting them:
 * the connection list load, the settings permission check and the license check. Only after the
 * list has loaded does it subscribe to connection, download and notification events, so pushed
 * updates land on a populated, name-sorted list through AddOrUpdateConnection and
 * PlaceConnectionInOrder. Dispose cancels outstanding requests and drops those subscriptions.
 */
using PelroLor.Downloader.App.Extensions;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Grpc.Core;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelroLor.Downloader.App.ViewModels
{
    public class MainViewModel : BindableBase, IDisposable
    {
        public event EventHandler<ConnectionViewModel> ConnectionDeleting;
        public event EventHandler<Notification> NotificationReceived;

        public string ServiceUrl { get; private set; }
        public bool IsSettingsAllowed { get; private set; }

        public ObservableCollection<ConnectionViewModel> Connections { get; } = new ObservableCollection<ConnectionViewModel>();

        private ILogger logger;
        private ServiceClient serviceClient;

        public MainViewModel(ILogger logger, ServiceClient serviceClient)
        {
            this.logger = logger;
            this.serviceClient = serviceClient;
            this.serviceClient.ServiceFailed += ServiceClient_ServiceFailed;

            LoadConnections();
            var uri = new Uri(((App)App.Current).ServiceUrl);
            ServiceUrl = uri.Host + ":" + uri.Port;
            GetIsSettingsAllowed();
            CheckLicenseStatusAsync();
        }
        public ConnectionViewModel GetConnection(string id)
        {
            // Blank or whitespace ids return null without searching.
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            return Connections.FirstOrDefault(c => c.ConnectionId.Equals(id));
        }
        /// <summary>
        /// Returns the view model that was removed, updated or created, or null when the service
        /// reports a deleted connection that is not in the list.
        /// </summary>
        public ConnectionViewModel AddOrUpdateConnection(Connection connection)
        {
            var connectionVM = Connections.FirstOrDefault(c => c.ConnectionId.Equals(connection.Id));
            if (connectionVM != null)
            {
                if (connection.Isdeleted)
                {
                    // connection is no longer available on the service,
                    // so remove it from our list
                    ConnectionDeleting?.Invoke(this, connectionVM);
                    // Removal follows the ConnectionDeleting event, so handlers still find the
                    // item in Connections.
                    Connections.Remove(connectionVM);
                }
                else
                {
                    connectionVM.UpdateConnection(connection);
                    // An update can change the name, and with it the sorted position, so the item
                    // is moved if needed.
                    PlaceConnectionInOrder(connectionVM);
                }
            }
            else if (!connection.Isdeleted)
            {
                connectionVM = new ConnectionViewModel(connection);
                // A new item is not yet in Connections, so this call inserts it.
                PlaceConnectionInOrder(connectionVM);
            }
            return connectionVM;
        }

        public void Dispose()
        {
            serviceClient.CancelRequests();
            UnsubscribeFromUpdates();
        }

        private void ServiceClient_ServiceFailed(object sender, ServiceClient.ServiceFailedEventArgs e)
        {
            // The URL is read before DisconnectService runs and is used only in the message shown
            // afterwards.
            string url = ((App)App.Current).ServiceUrl;
            serviceClient.CancelRequests();
            ((App)App.Current).DisconnectService();

            logger.Information($"Disconnecting service due to connection failure: " + (e.Exception?.Message ?? "(unknown error)"));

            XamlDialogExtension.CancelAllDialogs();
            // Not waited on: the dialog needs the UI thread this handler runs on.
            _ = NotificationHelper.ShowMessageAsync("Service connection to " + url + " lost.");
            e.Cancel = true;
        }
        /// <summary>
        /// IsSettingsAllowed raises no change notification in its setter, so the change is raised
        /// once at the end, whatever the outcome. Cancellation and PermissionDenied quietly leave
        /// it false; any other error is also logged.
        /// </summary>
        private async void GetIsSettingsAllowed()
        {
            try
            {
                await serviceClient.CheckSystemAccessAsync(SystemAccessKey.Settings);
                IsSettingsAllowed = true;
            }
            catch (OperationCanceledException)
            {
                IsSettingsAllowed = false;
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.PermissionDenied)
            {
                IsSettingsAllowed = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Failed to check system configuration access.");
                IsSettingsAllowed = false;
            }
            OnPropertyChanged(nameof(IsSettingsAllowed));

        }
        /// <summary>
        /// Runs unawaited from the constructor. An invalid license and a failed check both show the
        /// unlicensed message, the first with the license info and the second with the error text.
        /// Cancellation shows nothing.
        /// </summary>
        public async void CheckLicenseStatusAsync()
        {
            try
            {
                var license = await serviceClient.GetLicenseStatusAsync();
                if (!license.Valid)
                {
                    logger.Debug("License is not valid: " + license.Info + ".");
                    await NotificationHelper.ShowMessageAsync(
                        "This Downloader service is not licensed.\r\n\r\n" +
                        "Most features are still available for evaluation purposes, but actual downloads will not be performed.\r\n\r\n" +
                        "License details: " + license.Info);
                }
            }
            catch (OperationCanceledException)
            { /* ignore */ }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to retrieve license status");
                await NotificationHelper.ShowMessageAsync(
                    "This Downloader service is not licensed.\r\n\r\n" +
                    "Most features are still available for evaluation purposes, but actual downloads will not be performed.\r\n\r\n" +
                    "Error checking License: " + ex.Message);
            }
        }

        /// <summary>
        /// Called only after LoadConnections has filled the list, so connection and download
        /// updates are matched against loaded items.
        /// </summary>
        private void SubscribeToUpdates()
        {
            serviceClient.ConnectionUpdated += ServiceClient_ConnectionUpdated;
            serviceClient.DownloadUpdated += ServiceClient_DownloadUpdated;
            serviceClient.NotificationReceived += ServiceClient_NotificationReceived;

            serviceClient.SubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
            serviceClient.SubscribeServiceEvents(ServiceClient.SubscriptionType.Download);
            serviceClient.SubscribeServiceEvents(ServiceClient.SubscriptionType.Notification);
        }
        private void UnsubscribeFromUpdates()
        {
            serviceClient.ConnectionUpdated -= ServiceClient_ConnectionUpdated;
            serviceClient.DownloadUpdated -= ServiceClient_DownloadUpdated;
            serviceClient.NotificationReceived -= ServiceClient_NotificationReceived;

            serviceClient.UnsubscribeServiceEvents(ServiceClient.SubscriptionType.Connection);
            serviceClient.UnsubscribeServiceEvents(ServiceClient.SubscriptionType.Download);
            serviceClient.UnsubscribeServiceEvents(ServiceClient.SubscriptionType.Notification);
        }
        private void ServiceClient_ConnectionUpdated(object sender, Connection connection)
        {
            this.AddOrUpdateConnection(connection);
        }
        private void ServiceClient_DownloadUpdated(object sender, DownloadOp download)
        {
            // Downloads for a connection that is not in the list are ignored.
            var connection = Connections.FirstOrDefault(c => c.ConnectionId.Equals(download.Connectionid));
            connection?.UpdateDownload(download);
        }
        private void ServiceClient_NotificationReceived(object sender, Notification notification)
        {
            NotificationReceived(sender, notification);
        }
        /// <summary>
        /// Loads the list in name order and only then subscribes. If the load is cancelled or
        /// fails, no subscription is made, so the list receives no pushed updates.
        /// </summary>
        private async void LoadConnections()
        {
            try
            {
                var list = await serviceClient.GetConnectionListAsync();
                foreach (var connection in list.Connections.OrderBy(c => c.Name))
                {
                    Connections.Add(new ConnectionViewModel(connection));
                }

                SubscribeToUpdates();
            }
            catch (OperationCanceledException)
            { /* ignore */ }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to load the connection list.");
            }
        }
        /// <summary>
        /// Moves or inserts the item to keep Connections sorted by Name, placing it before the
        /// first item whose name compares greater. For example, in [A, C, E] a new D lands at index
        /// 2, giving [A, C, D, E].
        /// </summary>
        private void PlaceConnectionInOrder(ConnectionViewModel connection)
        {
            var alreadyExists = Connections.Contains(connection);
            var afterItem = Connections.Where(c => c.Name.CompareTo(connection.Name) > 0).FirstOrDefault();
            // With no later item the target is the end of the list.
            var newIndex = afterItem != null ? Connections.IndexOf(afterItem) : Connections.Count;

            // don't reorder if connection is already in correct place
            if (alreadyExists)
            {
                // An item sitting just before the first greater name is already in place: in [A,
                // D, E], D is at index 1 and newIndex is 2.
                if (Connections.IndexOf(connection) == newIndex - 1)
                {
                    return; // connection is already in correct place
                }
            }

            // reorder connection
            if (alreadyExists)
            {
                // For example, renaming B to F in [B, C, E] gives newIndex 3. Since 0 < 3, it
                // drops to 2, and after removal leaves [C, E], the insert gives [C, E, F].
                if (Connections.IndexOf(connection) < newIndex)
                {
                    // account for fact that we're removing the item at current index
                    newIndex--;
                }
                Connections.Remove(connection);
            }

            Connections.Insert(newIndex, connection);
        }
    }
}
