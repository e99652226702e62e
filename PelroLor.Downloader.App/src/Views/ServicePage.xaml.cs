/*
 * Code-behind for a page where the user picks or types a service host and port, validates them
 * through the view model, and connects. The plain connect button tries without credentials, while
 * the credentials button shows an authentication dialog first. ConnectOrPrompt catches
 * UnauthorizedAccessException, reopens the dialog with the credentials last tried, and retries
 * until the connection succeeds or the dialog is dismissed. Any other failure shows a message.
 */
#pragma warning disable IDE0002

using PelroLor.Downloader.App.Extensions;
using PelroLor.Downloader.App.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PelroLor.Downloader.App.Views;
public sealed partial class ServicePage
{
    public ViewModels.ServiceViewModel ViewModel { get; }
    public ServicePage()
    {
        InitializeComponent();

        ViewModel = ((App)App.Current).GetServiceOrCreateInstance<ViewModels.ServiceViewModel>();
        Loaded += ServicePage_Loaded;
    }

    private void ServicePage_Loaded(object sender, RoutedEventArgs e)
    {
        // Preselects the first entry of the recent-hosts list once the page has loaded.
        if (ViewModel.ServiceMRUList.Count > 0)
        {
            rpcHost.SelectedItem = ViewModel.ServiceMRUList.First();
        }
    }

    private void TextBox_Numeric_BeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs args)
    {
        // Rejects any edit whose resulting text contains a non-digit. Empty text passes, because
        // Any over no characters is false.
        args.Cancel = args.NewText.Any(c => !char.IsDigit(c));
    }

    private async void btnConnect_Click(object sender, SplitButtonClickEventArgs e)
    {
        if (await ViewModel.Validate())
        {
            // A plain connect never saves credentials; only the dialog can set this flag.
            ViewModel.SaveCredentialsOnConnect = false;
            await ConnectOrPrompt();
        }
    }

    private async void btnCredentials_Click(object sender, RoutedEventArgs e)
    {
        if (!await ViewModel.Validate())
        {
            return;
        }

        var credentials = await GetCredentials(ViewModel.GetDefaultCredentials());
        if (credentials is not null)
        {
            await ConnectOrPrompt(credentials);
        }
    }

    private async Task<System.Net.ICredentials?> GetCredentials(System.Net.ICredentials? credentials)
    {
        var serviceUri = new Uri(ViewModel.ServiceUrl);
        var authDialog = new UserControls.AuthenticationDialog(serviceUri, credentials);
        // Any result other than Primary returns null, which callers treat as a cancel.
        if (await this.ShowDialog(authDialog) is ContentDialogResult.Primary)
        {
            ViewModel.SaveCredentialsOnConnect = authDialog.SaveCredentials;
            return authDialog.GetCredentials();
        }
        return null;
    }

    private async Task ConnectOrPrompt(System.Net.ICredentials? credentials = null)
    {
        try
        {
            await ViewModel.Connect(credentials);
        }
        catch (UnauthorizedAccessException)
        {
            credentials = await GetCredentials(credentials);

            if (credentials is not null)
            {
                // Each rejected login prompts again, and cancelling the dialog ends the recursion.
                await ConnectOrPrompt(credentials);
            }
        }
        catch (Exception e)
        {
            await NotificationHelper.ShowMessageAsync($"Unable to connect: {e.Message}");
        }
    }

    private void rpcHost_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
        {
            var serviceHostItem = e.AddedItems.First();

            // A saved entry supplies both host and port, while typed text arrives as a string and
            // leaves the port unchanged.
            if (serviceHostItem is Helpers.ServiceMRU.ServiceHost host)
            {
                ViewModel.ServiceHost = host.HostName;
                ViewModel.ServicePort = host.PortNumber.ToString();
            }
            else if (serviceHostItem is string serviceHost)
            {
                ViewModel.ServiceHost = serviceHost;
            }
        }
    }

    private void rpcPort_GotFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        rpcPort.SelectAll();
    }
}
