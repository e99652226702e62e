/*
 * Code-behind for a ContentDialog whose content comes wholly from its XAML.
 */
namespace PelroLor.Downloader.App.UserControls;

using Microsoft.UI.Xaml.Controls;

public sealed partial class WaitDialog : ContentDialog
{
    public WaitDialog()
    {
        this.InitializeComponent();
    }
}
