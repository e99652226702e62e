/*
 * Wraps one Connection for the UI. Its fields become bindable properties, edits are saved to the
 * service, its downloads and log entries are mirrored into observable collections, and
 * connection-level actions run from here. Setters for editable settings go through
 * UpdateConnectionProperty, which writes the field by reflection, sends the whole connection
 * through ServiceClient, and announces the change once the save succeeds. UpdateConnection swaps
 * in a newer snapshot with the same Id and merges its logs and downloads into the collections;
 * UpdateDownload merges a single download the same way. Log entries are paged backwards by Id
 * through LoadMoreLogEntriesAsync, and IsLogsLimited records whether an older page may still
 * exist.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.App.UserControls;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Storage;

namespace PelroLor.Downloader.App.ViewModels
{
    public class ConnectionViewModel : BindableBase
    {
        /// <summary>
        /// Number of entries requested per log fetch; a reply shorter than this marks the end of
        /// the history.
        /// </summary>
        public const int LogPageSize = 20;

        private Serilog.ILogger logger;
        private Connection connection;

        private ServiceClient serviceClient;

        public string ConnectionId => this.connection.Id;
        public string ConnectionType => this.connection.Providertype;
        public string ConnectionUrl => connection.Baseurl;
        public string Username => connection.Username;
        public bool IsAuthenticated => !string.IsNullOrEmpty(Username);
        /// <summary>
        /// Needs a non-empty Name; for example "archive" gives "A".
        /// </summary>
        public string Icon => Name.Substring(0, 1).ToUpper();

        public string Name
        {
            get => connection.Name;
            set
            {
                // Icon is announced at once because UpdateConnectionProperty writes the new value
                // before its first await; Name itself is announced only after the service save
                // succeeds.
                if (!this.connection.Name.Equals(value))
                {

                    this.UpdateConnectionProperty(nameof(Name), value);
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        public string Downloadpath
        {
            get => connection.Downloadpath;
            set
            {
                if (!this.connection.Downloadpath.Equals(value))
                {
                    this.UpdateConnectionProperty(nameof(Downloadpath), value);
                    // IsDownloadPathSet is derived from the same field, so it is announced
                    // alongside, just as Icon is for Name.
                    OnPropertyChanged(nameof(IsDownloadPathSet));
                }
            }
        }

        public bool Overwritefiles
        {
            get => connection.Overwritefiles;
            set
            {
                if (!this.connection.Overwritefiles.Equals(value))
                {
                    this.UpdateConnectionProperty(nameof(Overwritefiles), value);
                }
            }
        }

        public int Cleanupafterdays
        {
            get => connection.Cleanupafterdays;
            set
            {
                if (!this.connection.Cleanupafterdays.Equals(value))
                {
                    this.UpdateConnectionProperty(nameof(Cleanupafterdays), value);
                }
            }
        }

        public bool IsEmailNotificationEnabled
        {
            get => connection.Emailnotify;
            set
            {
                if (!this.connection.Emailnotify.Equals(value))
                {
                    // The Connection field is Emailnotify, but bindings listen to
                    // IsEmailNotificationEnabled, so that name is passed as changedName for the
                    // notification.
                    this.UpdateConnectionProperty(nameof(Connection.Emailnotify), value, nameof(IsEmailNotificationEnabled));
                }
            }
        }

        public string EmailToAddresses
        {
            get => connection.Emailto;
            set
            {
                if (!this.connection.Emailto.Equals(value))
                {
                    this.UpdateConnectionProperty(nameof(Connection.Emailto), value, nameof(EmailToAddresses));
                }
            }
        }

        /// <summary>
        /// Any access entry at all makes the connection restricted; only an empty list means
        /// everyone is allowed.
        /// </summary>
        public string AccessStatus => connection.Access.Count > 0 ? "Restricted" : "Allow All";
        public IEnumerable<AccessEntry> AccessEntries => connection.Access;

        public bool IsDownloadPathSet => !string.IsNullOrWhiteSpace(connection.Downloadpath);

        /// <summary>
        /// Keys are the day counts stored in Cleanupafterdays and values are display labels; 0 is
        /// shown as never, and 183 days is labelled six months.
        /// </summary>
        public Dictionary<int, string> CleanupOptions { get; private set; } = new Dictionary<int, string>
        {
            { 0, "(Never)" },
            { 7, "7 days" },
            { 14, "14 days" },
            { 30, "30 days" },
            { 90, "90 days" },
            { 183, "6 months" },
            { 365, "1 year" },
        };

        /// <summary>
        /// True while older log entries may still exist on the server; RefreshLogAsync sets it back
        /// to true and each LoadMoreLogEntriesAsync page decides it again.
        /// </summary>
        public bool IsLogsLimited { get; private set; } = true;
        public ObservableCollection<DownloadViewModel> Downloads { get; } = new ObservableCollection<DownloadViewModel>();

        public ObservableCollection<LogEntry> Logs { get; } = new ObservableCollection<LogEntry>();

        public ConnectionViewModel(Connection connection)
        {
            this.connection = connection;

            // Download view models are built from the snapshot before the logger and service
            // client are fetched, since this step only reads the connection.
            PopulateDownloadModels();

            this.logger = ((App)App.Current).GetServiceOrCreateInstance<Serilog.ILogger>();
            this.serviceClient = ((App)App.Current).GetServiceOrCreateInstance<ServiceClient>();

            // RefreshLogAsync is async void, so the constructor returns before the first page
            // arrives; fetch failures are logged and shown inside LoadMoreLogEntriesAsync.
            RefreshLogAsync();
        }

        public void UpdateConnection(Connection newConnection)
        {
            // A snapshot of a different connection is refused, so the collections never mix data
            // from two connections.
            if (!newConnection.Id.Equals(this.connection.Id))
            {
                throw new Exception($"{nameof(UpdateConnection)}: Id mismatch, expected: {this.connection.Id}, actual: {newConnection.Id}");
            }

            this.connection = newConnection;

            // These notifications make bindings re-read the listed settings from the replaced
            // connection object.
            this.OnPropertyChanged(nameof(Name));
            this.OnPropertyChanged(nameof(Downloadpath));
            this.OnPropertyChanged(nameof(IsDownloadPathSet));
            this.OnPropertyChanged(nameof(Cleanupafterdays));
            this.OnPropertyChanged(nameof(Overwritefiles));


            // Entries are walked in ascending Id and each new one is inserted at the top, so the
            // newest ends up first; new Ids 41 then 42 leave 42 above 41. Ids already shown are
            // skipped.
            foreach (var log in this.connection.Relatedlogs.OrderBy(l => l.Id))
            {
                if (!this.Logs.Any(l => l.Id == log.Id))
                {
                    this.Logs.Insert(0, log);
                }
            }


            // updateLogs is false because the connection's own Relatedlogs were merged just above.
            foreach (var download in this.connection.Downloads.OrderBy(d => d.Id))
            {
                this.UpdateDownload(download, updateLogs: false);
            }

            // ToArray takes a snapshot so that items can be removed from Downloads while looping;
            // this drops view models whose download no longer appears in the connection.
            foreach (var item in this.Downloads.Where(d => !this.connection.Downloads.Any(cd => cd.Id == d.DownloadId)).ToArray())
            {
                _ = Downloads.Remove(item);
            }
        }

        public void UpdateDownload(DownloadOp download)
        {
            // The public overload also merges the download's related log entries.
            UpdateDownload(download, true);
        }

        public async void RefreshLogAsync()
        {
            // Starting from an empty list makes the next fetch send lastId 0 and load the first
            // page again.
            this.Logs.Clear();
            IsLogsLimited = true;
            await this.LoadMoreLogEntriesAsync();
        }

        public async Task<LogEntry> LoadMoreLogEntriesAsync()
        {
            try
            {
                if (IsLogsLimited)
                {
                    long lastId = 0;
                    if (Logs.Count > 0)
                    {
                        // The next page is requested just below the oldest entry shown; with Ids
                        // 100 down to 81 loaded, lastId is 80.
                        lastId = Logs.Select(l => l.Id).Min() - 1;
                    }

                    this.logger.Debug($"Fetching {LogPageSize} more log entries for connection {Name}, no newer than Id {lastId}.");

                    var res = await this.serviceClient.GetConnectionLogAsync(ConnectionId, lastId, LogPageSize);

                    int count = 0;
                    foreach (var item in res.Logs)
                    {
                        this.Logs.Add(item);
                        ++count;
                    }

                    // A full page keeps paging possible: 20 entries leave it true, 13 make it
                    // false. If exactly 20 entries remained, the next call fetches an empty page
                    // and then clears it.
                    IsLogsLimited = count >= LogPageSize;
                    OnPropertyChanged(nameof(IsLogsLimited));

                    // Returns the first entry of the new page, or null when the page is empty;
                    // null is also returned when paging has ended or the fetch failed.
                    return res.Logs.FirstOrDefault();

                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                this.logger.Error(ex, $"Failed to fetch log entries for connection {Name}");
                await NotificationHelper.ShowMessageAsync($"Failed to load log entries: {ex.Message}");
            }

            return null;
        }

        public async void RefreshDataAsync()
        {
            try
            {
                // Cancellation is ignored silently; any other error is logged and shown to the
                // user.
                await this.serviceClient.PerformConnectionActionAsync(this.connection, ConnectionAction.Refresh);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                this.logger.Error(ex, $"Failed to refresh connection {Name}");
                await NotificationHelper.ShowMessageAsync($"Failed to refresh connection: {ex.Message}");
            }
        }
        public async void DownloadAll()
        {
            var errors = new List<string>();

            // Downloads are started one after another in list order; a failed start is recorded so
            // the remaining downloads are still attempted.
            foreach (var item in this.Downloads.Where(d => d.IsDownloadAllowed))
            {
                try
                {
                    await item.StartDownloadAsync();
                }
                catch (Exception ex)
                {
                    errors.Add($"{item.Title}: {ex.Message}");
                }
            }

            if (errors.Count > 0)
            {
                // All failures are shown together in one message, one line per title with its
                // error.
                await NotificationHelper.ShowMessageAsync($"Errors starting downloads:\r\n\r\n{string.Join("\r\n", errors.ToArray())}");
            }
        }

        public async Task DeleteAsync()
        {
            try
            {
                this.logger.Information($"Deleting connection {this.Name} ({this.ConnectionId}).");
                await this.serviceClient.DeleteConnectionAsync(this.connection);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, $"Failed to delete connection {this.Name} ({this.ConnectionId}).");
                // Rethrown so the caller decides how to report it; unlike the other actions,
                // nothing is shown to the user here.
                throw;
            }
        }

        public async Task<StorageFolder> GetDownloadFolder()
        {
            // Returns null when no path is set or the folder cannot be opened; the latter is only
            // logged.
            if (!string.IsNullOrEmpty(Downloadpath))
            {
                try
                {
                    return await StorageFolder.GetFolderFromPathAsync(Downloadpath);
                }
                catch(Exception ex)
                {
                    this.logger.Error(ex, $"GetDownloadFolder: failed to access download path {this.Downloadpath}");
                }
            }

            return null;
        }


        public async Task SaveAccessAsync(IEnumerable<AccessEntry> newAccessEntries)
        {
            try
            {
                // The access list is replaced in place before the save, and AccessStatus is
                // announced only once the service accepts the update.
                this.connection.Access.Clear();
                this.connection.Access.AddRange(newAccessEntries);
                await this.serviceClient.UpdateConnectionAsync(this.connection);
                OnPropertyChanged(nameof(AccessStatus));
            }
            catch (Grpc.Core.RpcException ex)
            {
                // A gRPC failure shows the server's status detail text as it is and is not logged.
                await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, $"Failed to save ACL for Connection {this.Name}.");
                await NotificationHelper.ShowMessageAsync($"Failed to save ACL: {ex.Message}");
            }
        }

        public ContentDialog GetReauthenticateDialog()
        {
            // The provider type picks the dialog; for HtmlIndex the base data is read-only, so
            // only the credentials can be entered again.
            if (this.connection.Providertype == "HtmlIndex")
            {
                return new HttpConnectionDialog()
                {
                    DialogTitle = "Re-authenticate: " + this.connection.Name,
                    ProviderName = this.connection.Name,
                    BaseUrl = this.connection.Baseurl,
                    UserName = this.connection.Username,
                    IsBaseDataReadonly = true
                };
            }
            else if (this.connection.Providertype == "Salesforce")
            {
                // The Salesforce dialog starts from the stored base URL with the stored app
                // preselected.
                return new SalesforceConnectionDialog(this.connection.Baseurl)
                {
                    DialogTitle = "Re-authenticate: " + this.connection.Name,
                    SelectedApp = this.connection.Providerapp
                };
            }
            else
            {
                throw new NotSupportedException("Unsupported connection provider type '" + this.connection.Providertype + "'");
            }
        }


        public async Task ReauthenticateAsync(ContentDialog authDialog, ContentDialogResult result)
        {
            try
            {
                // Changes go to a copy so the wrapped connection stays unchanged unless the
                // service accepts the new credentials.
                var cloneConnection = new Connection(this.connection);

                if (authDialog is HttpConnectionDialog httpDialog)
                {
                    // The HTTP dialog counts only when confirmed with the primary button; the
                    // Salesforce dialog instead needs a completed login, whatever its result.
                    if (result != ContentDialogResult.Primary)
                    {
                        return;
                    }

                    cloneConnection.Username = httpDialog.UserName;
                    cloneConnection.Secret = httpDialog.UserSecret;
                }
                else if (authDialog is SalesforceConnectionDialog sfDialog)
                {
                    if (!sfDialog.IsLoginCompleted)
                    {
                        return;
                    }

                    // For Salesforce the connection Id is taken from the login's OrgId, so the Id
                    // itself may change here.
                    cloneConnection.Id = sfDialog.OAuthHelper.OrgId;
                    cloneConnection.Username = sfDialog.OAuthHelper.UserName;
                    cloneConnection.Secret = sfDialog.OAuthHelper.RefreshToken;
                    // A missing AppId is stored as an empty string.
                    cloneConnection.Providerapp = sfDialog.OAuthHelper.AppId ?? string.Empty;
                }
                else
                {
                    throw new NotSupportedException($"Unsupported authentication dialog type '{authDialog.GetType().Name}'");
                }

                await this.serviceClient.ReauthenticateConnectionAsync(cloneConnection);

                // Only Id and Username are copied back; the secret stays on the copy that was sent
                // to the service.
                this.connection.Id = cloneConnection.Id;

                this.connection.Username = cloneConnection.Username;
                OnPropertyChanged(nameof(Username));
                OnPropertyChanged(nameof(IsAuthenticated));
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, "ReauthenticateAsync: failed to re-authenticate connection.");
                await NotificationHelper.ShowMessageAsync($"Failed to re-authenticate connection. Details: {ex.Message}");
            }
        }


        /// <summary>
        /// Throws if the download belongs to another connection. An unknown download gets a new
        /// view model at the top of the list, and a known one is updated in place.
        /// </summary>
        private void UpdateDownload(DownloadOp download, bool updateLogs)
        {
            if (!download.Connectionid.Equals(this.connection.Id))
            {
                throw new Exception($"{nameof(UpdateDownload)}: Connection Id mismatch, expected: {this.connection.Id}, actual: {download.Connectionid}");
            }

            var downloadModel = this.Downloads.FirstOrDefault(d => d.DownloadId == download.Id);

            if (downloadModel != null)
            {
                downloadModel.UpdateDownload(download);
            }
            else
            {
                this.Downloads.Insert(0, new DownloadViewModel(download));
            }

            if (updateLogs)
            {
                foreach (var log in download.Relatedlogs.OrderBy(l => l.Id))
                {
                    // Entries with Id 0 and entries already listed are skipped; new ones are
                    // inserted at the top in ascending Id order, so the newest ends up first.
                    if (log.Id != 0 && !this.Logs.Any(l => l.Id == log.Id))
                    {
                        this.Logs.Insert(0, log);
                    }
                }
            }
        }

        private void PopulateDownloadModels()
        {
            // Add keeps the snapshot's order here, whereas downloads that arrive later are
            // inserted at index 0.
            foreach (var download in this.connection.Downloads)
            {
                this.Downloads.Add(new DownloadViewModel(download));
            }
        }

        /// <summary>
        /// Writes one Connection property by name through reflection, pushes the whole connection
        /// to the service, and raises PropertyChanged (under changedName when the view model's
        /// property has another name) only after the save succeeds. The name must
        /// match a public writable Connection property whose type is exactly T, or
        /// ArgumentException is thrown. Because this is async void, callers cannot await it or
        /// catch its exceptions.
        /// </summary>
        private async void UpdateConnectionProperty<T>(string propertyName, T value, string? changedName = null)
        {
            // The lookup is by exact name on the Connection's runtime type; the type and
            // writability checks below reject any property that cannot take a value of type T.
            var pi = this.connection.GetType().GetProperty(propertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

            if (pi == null)
            {
                throw new ArgumentException($"Connection does not have a property named {propertyName}", nameof(propertyName));
            }

            if (pi.PropertyType != typeof(T))
            {
                throw new ArgumentException($"Connection {propertyName} is not of type {typeof(T).ToString()}", nameof(T));
            }

            if (!pi.CanWrite)
            {
                throw new ArgumentException($"Connection does not allow writing {propertyName}", nameof(propertyName));
            }

            // The old value is kept for rollback and compared with Equals, so the current field
            // value must not be null.
            var oldValue = pi.GetValue(this.connection);

            // Equal values skip the write and the save, even if a caller did not check for a
            // change first.
            if (!oldValue.Equals(value))
            {
                // The field is written before the await, so the connection sent to the service
                // carries the new value and getters return it at once.
                pi.SetValue(this.connection, value);

                try
                {
                    await this.serviceClient.UpdateConnectionAsync(this.connection);
                    // changedName lets a view model property with another name, such as
                    // IsEmailNotificationEnabled, receive the notification.
                    this.OnPropertyChanged(changedName ?? propertyName);
                }
                catch (Exception ex)
                {
                    // Roll back new value.
                    pi.SetValue(this.connection, oldValue);

                    this.logger.Error(ex, $"UpdateConnectionProperty: Failed to save connection.");
                    await NotificationHelper.ShowMessageAsync($"Failed to save connection. Details: {ex.Message}");
                }
            }
        }

    }
}
