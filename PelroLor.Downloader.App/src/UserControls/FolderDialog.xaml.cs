/*
 * Lets the user browse to a folder and returns its path only once it is confirmed writable. The
 * constructor gets a FolderViewModel from the app's services, subscribes to its changes and starts
 * a listing. List selection sets the selected path; double-tap or Enter in the path box loads
 * another folder. A primary click keeps the dialog open while write access is checked, then hides
 * it on success, and ShowAsync reports that outcome as Primary.
 */
using PelroLor.Downloader.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Windows.System;

namespace PelroLor.Downloader.App.UserControls
{
    public sealed partial class FolderDialog : ContentDialog, IOverrideDialog
    {
        public FolderViewModel ViewModel { get; private set; }
        public string SelectedPath { get => ViewModel.SelectedPath; }
        private bool primaryButtonResult = false;

        /// <summary>
        /// Creates an instance of <see cref="FolderDialog"/>.
        /// </summary>
        /// <param name="defaultFolder">This argument is optional for suggesting a default starting folder.</param>
        public FolderDialog(string defaultFolder = null)
        {
            this.InitializeComponent();

            ViewModel = ((App)Application.Current).GetServiceOrCreateInstance<FolderViewModel>();
            // Runs before subscribing so the button state matches whatever path the view model
            // already holds.
            SetPrimaryButtonState();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.GetDirectoryListingAsync(defaultFolder);
        }

        /// <summary>
        /// Shows the dialog and reports <see cref="ContentDialogResult.Primary"/> when a writable folder was accepted
        /// with the primary button, since that button keeps the dialog open until the check has passed.
        /// </summary>
        public new async Task<ContentDialogResult> ShowAsync()
        {
            var result = await base.ShowAsync();
            // Hide() ends the base dialog with None, so this flag is what turns a confirmed folder
            // into Primary.
            if (primaryButtonResult)
            {
                result = ContentDialogResult.Primary;
            }

            return result;
        }

        public Windows.Foundation.IAsyncOperation<ContentDialogResult> ShowOverrideAsync()
        {
            // Wraps the Task-based ShowAsync as a WinRT async operation for callers that use
            // IOverrideDialog.
            return ShowAsync().AsAsyncOperation();
        }

        #region Event Handlers
        private void FolderPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is FolderViewModel.FolderModel directory)
            {
                ViewModel.SelectFolder(directory);
            } 
            else
            {
                // Passes null when nothing was added, such as on deselection, so the view model's
                // selected path does not keep a folder that is no longer selected.
                ViewModel.SelectFolder(null);
            }
        }

        private void FolderPicker_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            if (FolderPicker.SelectedItem is FolderViewModel.FolderModel directory)
            {
                ViewModel.GetDirectoryListingAsync(directory.Path);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FolderViewModel.SelectedPath))
            {
                SetPrimaryButtonState();
            }
        }
        #endregion

        #region Helpers
        private void SetPrimaryButtonState()
        {
            IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(ViewModel.SelectedPath);
        }
        #endregion

        private async void FolderDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Set before the first await because the click args are read once the handler yields;
            // without it the dialog would close before the write check finishes.
            args.Cancel = true;
            if (await ViewModel.IsSelectedPathWriteAccessibleAsync())
            {
                primaryButtonResult = true;
                Hide();
            }
        }

        private void CurrentFolderControl_PreviewKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter)
            {
                // Enter loads whatever path was typed into the box.
                ViewModel.GetDirectoryListingAsync(CurrentFolderControl.Text);
            }
        }
    }
}
