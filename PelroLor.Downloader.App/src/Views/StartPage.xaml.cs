/*
 * Code-behind for the start page that only loads its XAML content.
 */
namespace PelroLor.Downloader.App.Views;

public sealed partial class StartPage : Microsoft.UI.Xaml.Controls.Page
{
    public StartPage()
    {
        this.InitializeComponent();
    }
}
