/*
 * Browses a directory tree held by the remote service: a listing is fetched for a path, turned
 * into FolderModel entries bound to the view, and the user's pick is tracked in SelectedPath.
 * GetDirectoryListingAsync feeds UpdateDirectoryListing, which sets CurrentFolder before naming
 * the entries, so IsParentDir compares against the newly listed folder. SelectFolder and
 * IsSelectedPathWriteAccessibleAsync then work on whatever SelectedPath holds. Failures are logged
 * and shown to the user rather than thrown.
 */
using CommunityToolkit.Common.Collections;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Grpc.Core;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace PelroLor.Downloader.App.ViewModels
{
    public class FolderViewModel : BindableBase
    {
        /// <summary>
        /// Display name given to a listed entry whose path is a strict prefix of the current
        /// folder.
        /// </summary>
        public const string PARENT_DISPLAY = "..";

        private ILogger logger;
        private ServiceClient serviceClient;

        public string CurrentFolder
        {
            get => _currentFolder;
            set => Set(ref _currentFolder, value);
        }
        private string _currentFolder;

        public string SelectedPath
        {
            get => _selectedPath;
            private set => Set(ref _selectedPath, value);
        }
        private string _selectedPath;

        public ObservableCollection<FolderModel> SubFolderList { get; private set; } = new ObservableCollection<FolderModel>();

        public FolderViewModel(ILogger logger, ServiceClient serviceClient)
        {
            this.logger = logger;
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and every exception is caught here. With
        /// no argument, the current folder is listed again.
        /// </summary>
        public async void GetDirectoryListingAsync(string path = null)
        {
            try
            {
                // Cleared up front so that nothing stays selected if the request fails;
                // CurrentFolder and the list keep their old contents in that case.
                SelectedPath = null;
                if (path == null)
                {
                    path = CurrentFolder;
                }

                var list = await serviceClient.GetDirectoryListingAsync(path);
                UpdateDirectoryListing(path, list.Subdirs.Select(d => d.Path));
            }
            catch (OperationCanceledException)
            { /* ignore */ }
            catch (RpcException ex)
            {
                logger.Warning(ex, $"Failed to retrieve folder listing for {path}.");
                await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, $"Failed to retrieve folder listing for {path}.");
                await NotificationHelper.ShowMessageAsync(ex.Message);
            }
        }
        /// <summary>
        /// Asks the service to check that it can write to SelectedPath; any failure other than
        /// cancellation shows a message and returns false.
        /// </summary>
        public async Task<bool> IsSelectedPathWriteAccessibleAsync()
        {
            // With nothing selected, it returns false without asking the service or showing a
            // message.
            if (SelectedPath == null)
            {
                return false;
            }

            try
            {
                await serviceClient.CheckDirectoryAccessAsync(SelectedPath);
                return true;
            }
            catch (OperationCanceledException)
            { /* ignore */ }
            catch (RpcException ex)
            {
                logger.Warning(ex, $"Failed to write to {SelectedPath}.");
                await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, $"Failed to write to {SelectedPath}.");
                await NotificationHelper.ShowMessageAsync(ex.Message);
            }
            return false;
        }


        public void SelectFolder(FolderModel folder)
        {
            if (folder == null)
            {
                SelectedPath = null;
            }
            else if (IsParentDir(folder.Path))
            {
                // Picking the parent entry selects the folder currently being listed, not the
                // parent's own path.
                SelectedPath = CurrentFolder;
            }
            else
            {
                SelectedPath = folder.Path;
            }
        }

        /// <summary>
        /// True only when path is a strict prefix of CurrentFolder: with CurrentFolder
        /// "C:\Data\Sub", "C:\Data" gives true, while "C:\Data\Sub" itself gives false because the
        /// lengths match.
        /// </summary>
        public bool IsParentDir(string path) => 
            CurrentFolder.StartsWith(path) && CurrentFolder.Length > path.Length;

        private void UpdateDirectoryListing(string path, IEnumerable<string> subdirs)
        {
            // Must be set before the loop, since IsParentDir reads CurrentFolder to decide which
            // entry is the parent.
            CurrentFolder = path;
            SubFolderList.Clear();
            foreach (var subdir in subdirs)
            {
                var folder = new FolderModel { Path = subdir };
                folder.DisplayName = IsParentDir(subdir) ? PARENT_DISPLAY : Path.GetFileName(subdir);
                SubFolderList.Add(folder);
            }
            // After a successful listing, the listed folder itself becomes the selection.
            SelectedPath = path;
        }

        public class FolderModel
        {
            public string Path { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
