using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PelroLor.Downloader.App.UserControls;
using Windows.Foundation;

namespace PelroLor.Downloader.App.Extensions
{
    /// <summary>
    /// XamlDialogExtension - shows ContentDialogs from an element of the window they belong to
    /// </summary>
    public static class XamlDialogExtension
    {
        /// <summary>
        /// Dialogs shown through ShowDialog that have not closed yet.
        /// </summary>
        private static readonly List<ContentDialog> openDialogs = new List<ContentDialog>();

        /// <summary>
        /// Shows the dialog in the element's XamlRoot, which a ContentDialog needs in a desktop app.
        /// A dialog that implements IOverrideDialog is shown through its own ShowOverrideAsync.
        /// </summary>
        public static IAsyncOperation<ContentDialogResult> ShowDialog(this UIElement element, ContentDialog dialog)
        {
            dialog.XamlRoot = element.XamlRoot;

            openDialogs.Add(dialog);
            dialog.Closed += (sender, args) => openDialogs.Remove(sender);

            return dialog is IOverrideDialog overrideDialog ? overrideDialog.ShowOverrideAsync() : dialog.ShowAsync();
        }

        /// <summary>
        /// Closes every dialog shown through ShowDialog that is still open.
        /// </summary>
        public static void CancelAllDialogs()
        {
            foreach (var dialog in openDialogs.ToArray())
            {
                dialog.Hide();
            }
            openDialogs.Clear();
        }
    }
}
