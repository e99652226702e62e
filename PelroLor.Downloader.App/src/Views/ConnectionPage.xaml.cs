/*
 * Code-behind for a page that manages one connection. It covers the download folder setting, the
 * downloads grid (with Delete-key and context-menu actions), the log list, renaming, deleting,
 * reauthenticating and editing access. The page keeps the ConnectionViewModel passed to its
 * constructor, and most handlers pass the work on to it or to the DownloadViewModel of a grid row.
 * Destructive actions first ask for confirmation in a ContentDialog given this page's XamlRoot.
 * Outcomes and errors of deleting and opening the folder are reported through NotificationHelper
 * messages instead of being thrown.
 */
using CommunityToolkit.WinUI.UI.Controls;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.App.Extensions;
using PelroLor.Downloader.App.UserControls;
using PelroLor.Downloader.App.ViewModels;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Windows.UI.Popups;

namespace PelroLor.Downloader.App.Views;

public sealed partial class ConnectionPage : Page
{
    public ConnectionViewModel ViewModel { get; private set; }

    public Visibility IsServiceLocal
    {
        get
        {
            try
            {
                var uri = new Uri(((App)Application.Current).ServiceUrl);
                return uri.IsLoopback ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }
    }

    public ConnectionPage(ConnectionViewModel connection)
    {
        // Set before InitializeComponent so the view model already exists when the markup is
        // loaded.
        this.ViewModel = connection;
        this.InitializeComponent();
    }
    
    #region Settings

    /// <summary>
    /// The folder dialog starts at the current download path, and the path is replaced only when
    /// the primary button closes it; cancelling leaves it unchanged.
    /// </summary>
    public async Task PickDownloadPathAsync()
    {
        //pick folder dialog
        var folderDialog = new FolderDialog(ViewModel.Downloadpath);

        var result = await this.ShowDialog(folderDialog);
        if (result == ContentDialogResult.Primary)
        {
            //user picked a folder
            ViewModel.Downloadpath = folderDialog.SelectedPath;
        }
    }
    
    #endregion
    private async void DataExportsGrid_KeyUp(object sender, KeyRoutedEventArgs e)
    {
        // Only the Delete key with at least one selected row opens the prompt, and the title shows
        // the selection count.
        if (e.Key == VirtualKey.Delete && DataExportsGrid.SelectedItems.Count > 0)
        {
            ContentDialog deleteDialog = new()
            {
                Title = $"Remove {DataExportsGrid.SelectedItems.Count} file references from the list?",
                Content = $"Downloaded files will remain on disk.\r\n\r\nThis action cannot be undone, are you sure?",
                PrimaryButtonText = "Delete",
                CloseButtonText = "Cancel",
                XamlRoot = this.XamlRoot
            };

            if (await deleteDialog.ShowAsync() == ContentDialogResult.Primary)
            {
                // Rows that are not DownloadViewModel are skipped; RemoveAsync is started for each
                // remaining row without being awaited.
                foreach (var item in DataExportsGrid.SelectedItems)
                {
                   if(item is DownloadViewModel export)
                       export.RemoveAsync();
                }
            }
        }
    }
    
    #region Command Bar Button Handlers

    private async void DeleteButton_Click(object sender, RoutedEventArgs e)
    {

        ContentDialog deleteDialog = new()
        {
            Title = "Delete " + ViewModel.Name + " permanently?",
            Content = "This action cannot be undone!",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            XamlRoot = this.XamlRoot
        };

        if (await deleteDialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // The name is captured before deletion so both messages show it as it was.
            var name = ViewModel.Name;
            // Errors become a user message, so nothing escapes this async void handler.
            try
            {
                await ViewModel.DeleteAsync();
                _ = await NotificationHelper.ShowMessageAsync($"{name} has been deleted.");
            }
            catch (Exception ex)
            {
                _ = await NotificationHelper.ShowMessageAsync($"Failed to delete {name}, details: {ex.Message}");
            }
        }
    }

    private void RenameButton_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while the title editor is open; PageTitleEdit_LostFocus
        // enables it again.
        CommandBarRenameButton.IsEnabled = false;

        //update pagetitle
        PageTitleEdit.Visibility = Visibility.Visible;
        PageTitleEdit.MinWidth = PageTitle.ActualWidth; //set to current size or it will jump when losing 'PageTitle'
        PageTitleEdit.Focus(FocusState.Programmatic);
        PageTitleEdit.SelectAll();
    }

    private void PageTitle_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Double-tapping the title starts the same inline rename as the command bar button.
        RenameButton_Click(sender, e);
    }

    private void PageTitleEdit_LostFocus(object sender, RoutedEventArgs args)
    {
        // Losing focus is the only way editing ends, whether the user clicked away or pressed
        // Enter.
        PageTitleEdit.Visibility = Visibility.Collapsed;
        CommandBarRenameButton.IsEnabled = true;
    }

    private void PageTitleEdit_KeyUp(object sender, KeyRoutedEventArgs e)
    {
        //"shift" to next element
        if (e.Key == VirtualKey.Enter)
        {
            // Enter moves focus to the next element under this page's root, which fires LostFocus
            // and closes the editor; the key is marked handled.
            var options = new FindNextElementOptions { SearchRoot = this.XamlRoot.Content };
            FocusManager.TryMoveFocus(FocusNavigationDirection.Next, options);

            e.Handled = true;
        }
    }
    
    #endregion
    
    private async void LogsShowMore_Click(object sender, RoutedEventArgs e)
    {
        // The returned log entry, if any, is scrolled into view; a null result means nothing to
        // show, so the grid does not move.
        var newest = await ViewModel.LoadMoreLogEntriesAsync();
        
        if(newest is not null)
            LogDataGrid.ScrollIntoView(newest, null);
    }
    
    #region Restore from Authentication Repository

    /// <summary>
    /// User intends to reauthenticate with the same service, Do not create a new ConnectionViewModel.
    /// </summary>
    private async void ReAuthenticate_Click(object sender, RoutedEventArgs e)
    {
        var authDialog = ViewModel.GetReauthenticateDialog();

        var result = await this.ShowDialog(authDialog);
        // The dialog result is always passed on, cancel included, so the view model decides what a
        // cancelled dialog means.
        await ViewModel.ReauthenticateAsync(authDialog, result);
    }

    #endregion
    
    private async void DownloadPathPick_Click(object sender, RoutedEventArgs e)
    {
        await PickDownloadPathAsync();
    }

    private async void DownloadPathShow_Click(object sender, RoutedEventArgs e)
    {
        // A null folder does nothing; no message is shown.
        var folder = await ViewModel.GetDownloadFolder();
        if (folder != null)
        {
            try
            {
                // Launch the retrieved folder in File Explorer.
                var folderLaunched = await Launcher.LaunchFolderAsync(folder);
                // A false result from the launcher and a thrown exception are both reported with
                // the folder path.
                if (folderLaunched == false)
                {
                    _ = await NotificationHelper.ShowMessageAsync($"Cannot open the folder {folder.Path}, unknown error.");
                }
            }
            catch (Exception ex)
            {
                _ = await NotificationHelper.ShowMessageAsync($"Cannot open the folder {folder.Path}. Details: {ex.Message}.");
            }
        }

    }


    #region Datagrid context menu

    /// <summary>
    /// Before the menu opens, its items take the DataContext of the row that was right-clicked;
    /// outside a row no menu opens.
    /// </summary>
    private void DataExportsGrid_ContextRequested(UIElement sender, ContextRequestedEventArgs e)
    {
        var download = (e.OriginalSource as FrameworkElement)?.DataContext as DownloadViewModel;
        foreach (var item in ((MenuFlyout)DataExportsGrid.ContextFlyout).Items)
        {
            // Every item gets the row's view model, or null when the click was outside a row, so
            // no stale row from an earlier click remains.
            item.DataContext = download;
        }
        e.Handled = download == null;
    }

    /// <summary>
    /// These menu handlers read the DownloadViewModel assigned in DataExportsGrid_ContextRequested;
    /// all except SaveFile start the action without awaiting it.
    /// </summary>
    private void ContextMenu_DownloadNow_Click(object sender, RoutedEventArgs e)
    {
        ((sender as FrameworkElement).DataContext as DownloadViewModel).DownloadNowAsync();
    }

    private void ContextMenu_Cancel_Click(object sender, RoutedEventArgs e)
    {
        ((sender as FrameworkElement).DataContext as DownloadViewModel).CancelDownloadAsync();
    }

    private async void ContextMenu_SaveFile_Click(object sender, RoutedEventArgs e)
    {
        await ((sender as FrameworkElement).DataContext as DownloadViewModel).SaveFileAsync();
    }

    private void ContextMenu_Ignore_Click(object sender, RoutedEventArgs e)
    {
        ((sender as FrameworkElement).DataContext as DownloadViewModel).IgnoreAsync();
    }

    private void ContextMenu_ReQueue_Click(object sender, RoutedEventArgs e)
    {
        ((sender as FrameworkElement).DataContext as DownloadViewModel).ReQueueAsync();
    }

    private void ContextMenu_Remove_Click(object sender, RoutedEventArgs e)
    {
        ((sender as FrameworkElement).DataContext as DownloadViewModel).RemoveAsync();
    }
    
    #endregion

    #region Edit permissions
    private async void EditAccess_Click(object sender, RoutedEventArgs e)
    {
        // The ServiceClient comes from the app's service container and is given to the dialog
        // together with the connection name and its current entries.
        var service = ((App)Application.Current).GetServiceOrCreateInstance<ServiceClient>();
        var acl = new AclDialog(ViewModel.Name, ViewModel.AccessEntries, service)
        {
            XamlRoot = this.Content.XamlRoot
        };

        var result = await acl.ShowAsync();
        if (result == ContentDialogResult.Primary)
        {
           // Only the primary button saves, using the entries as edited in the dialog; any other
           // result discards the edits.
           await ViewModel.SaveAccessAsync(acl.AccessEntries);
        }
    }
    
    #endregion
}
