/*
 * A control for adding connections that resolves a ConnectionAuthenticationViewModel from the app
 * and uses it as its data context. Each handler sets the view model's working state, shows a
 * connection dialog, stores the dialog's result through the view model and then clears the working
 * state.
 */
using PelroLor.Downloader.App.Extensions;
using PelroLor.Downloader.App.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace PelroLor.Downloader.App.UserControls;

public sealed partial class NewConnectionControl : UserControl
{
    public ConnectionAuthenticationViewModel ViewModel { get; set; }

    public NewConnectionControl()
    {
        InitializeComponent();
        ViewModel = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<ConnectionAuthenticationViewModel>();
        ViewModel = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<ConnectionAuthenticationViewModel>();
        // XAML bindings in this control resolve against the view model.
        DataContext = ViewModel;
    }

    public async void AddHttpProviderClick()
    {
        ViewModel.SetWorking(true);

        var formDialog = new HttpConnectionDialog();
        // The connection is saved only for the primary button; any other way of closing the dialog
        // skips the save.
        if (await this.ShowDialog(formDialog) == ContentDialogResult.Primary)
        {
            await ViewModel.UpsertHttpConnectionAsync(formDialog.ProviderName, formDialog.BaseUrl, formDialog.UserName, formDialog.UserSecret);
        };

        ViewModel.SetWorking(false);
    }

    public async void SalesforceAuthenticateClick()
    {
        ViewModel.SetWorking(true);

        var formDialog = new SalesforceConnectionDialog(null);
        // The dialog's button result is ignored here.
        await this.ShowDialog(formDialog);

        // Saving depends only on whether the login finished inside the dialog.
        if (formDialog.IsLoginCompleted)
        {
            await ViewModel.UpsertSalesforceConnectionAsync(formDialog.OAuthHelper);
        }

        ViewModel.SetWorking(false);
    }
}
