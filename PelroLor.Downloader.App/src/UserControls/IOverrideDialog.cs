using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace PelroLor.Downloader.App.UserControls
{
    /// <summary>
    /// A dialog whose result differs from the one ContentDialog.ShowAsync reports;
    /// XamlDialogExtension.ShowDialog shows it through ShowOverrideAsync.
    /// </summary>
    public interface IOverrideDialog
    {
        IAsyncOperation<ContentDialogResult> ShowOverrideAsync();
    }
}
