/*
 * Code-behind for the settings page, which hands button clicks to a SettingsViewModel and reflects
 * that view model's events on the save buttons. Validation events set each save button's enabled
 * state from the result, and saved events turn it off again until the next validation. License,
 * access-list and app-credential actions open a dialog first and call the view model only when the
 * dialog returns a usable result. Each handler awaits its view-model call, so the work finishes
 * before the handler returns.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PelroLor.Downloader.App.Extensions;

namespace PelroLor.Downloader.App.Views
{
    public sealed partial class SettingsPage : Page
    {
        public PelroLor.Downloader.App.ViewModels.SettingsViewModel ViewModel { get; private set; }

        public SettingsPage()
        {
            // The view model is assigned before InitializeComponent, so it is already set when the
            // page's markup is built.
            ViewModel = ((App)Application.Current).GetServiceOrCreateInstance<PelroLor.Downloader.App.ViewModels.SettingsViewModel>();
            this.InitializeComponent();

            // The page subscribes once, here, for its whole lifetime; each handler below only
            // toggles the enabled state of one save button.
            ViewModel.SystemSettingsValidated += ViewModel_SystemSettingsValidated;
            ViewModel.MailSettingsValidated += ViewModel_MailSettingsValidated;
            ViewModel.SystemSettingsSaved += ViewModel_SystemSettingsSaved;
            ViewModel.MailSettingsSaved += ViewModel_MailSettingsSaved;
        }

        private void ViewModel_SystemSettingsValidated(object sender, PelroLor.Downloader.App.ViewModels.SettingsViewModel.ValidationEventArgs e)
        {
            // The button follows the latest validation result, so invalid input disables saving
            // until another validation reports it valid.
            SaveSystemSettings.IsEnabled = e.IsValid;
        }

        private void ViewModel_MailSettingsValidated(object sender, PelroLor.Downloader.App.ViewModels.SettingsViewModel.ValidationEventArgs e)
        {
            SaveMailSettings.IsEnabled = e.IsValid;
        }

        private void ViewModel_SystemSettingsSaved(object sender, EventArgs e)
        {
            // Saving disables the button again, so it only becomes clickable after a later
            // validation passes.
            SaveSystemSettings.IsEnabled = false;
        }

        private void ViewModel_MailSettingsSaved(object sender, EventArgs e)
        {
            SaveMailSettings.IsEnabled = false;
        }

        private async void SaveSystemSettings_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.SaveSystemSettingsAsync();
        }

        private async void SaveMailSettings_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.SaveMailSettingsAsync();
        }

        private async void DeactivateLicense_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.DeactivateLicenseAsync();
        }

        private async void LicenseSubscription_Click(object sender, RoutedEventArgs e)
        {
            var link = await ViewModel.GetSubscriptionManageLink();
            // A null or empty link means there is nothing to manage, and no dialog is shown.
            if (!string.IsNullOrEmpty(link))
            {
                var webViewDialog = new PelroLor.Downloader.App.UserControls.WebViewDialog { DialogTitle = "Manage License Subscription" };
                webViewDialog.SetLocation(new Uri(link));
                await this.ShowDialog(webViewDialog);
            }
        }

        private async void PurchaseLicense_Click(object sender, RoutedEventArgs e)
        {
            // Check which license type user chooses to proceed with
            var licenseDialog = new PelroLor.Downloader.App.UserControls.LicenseDialog();
            await this.ShowDialog(licenseDialog);
            // None means the dialog closed without a choice, so the purchase flow stops before any
            // purchase dialog opens.
            if (licenseDialog.LicenseType == Services.PaymentService.LicenseType.None)
                return;

            // Open Paddle dialog
            var webHookAddress = ViewModel.GetPurchaseLink(licenseDialog.LicenseType);
            var purchaseDialog = new PelroLor.Downloader.App.UserControls.PurchaseDialog(webHookAddress);
            await this.ShowDialog(purchaseDialog);
            if (purchaseDialog.IsPurchaseCompleted)
            {
                // Display wait dialog while checking license status
                var waitDialog = new PelroLor.Downloader.App.UserControls.WaitDialog();
                // The wait dialog is deliberately not awaited, so it stays visible while the
                // license is applied and Hide closes it afterwards.
                _ = this.ShowDialog(waitDialog);
                await ViewModel.ApplyPurchasedLicenseAsync(purchaseDialog.Response);
                waitDialog.Hide();
            }
        }

        private async void SaveLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.UpdateLicenseKeyAsync();
        }

        /// <summary>
        /// An empty NewText passes, because Any is false on an empty string, so the box can be
        /// cleared; for example "12a" is cancelled while "12" is accepted.
        /// </summary>
        private void TextBox_Numeric_BeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs args)
        {
            // Only allow digits
            args.Cancel = args.NewText.Any(c => !char.IsDigit(c));
        }

        private void TestEmail_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.TestMailSettings(true);
        }

        private void AclEdit_Click(object sender, RoutedEventArgs e)
        {
            // The handler acts only when the click source is a Button whose CommandParameter is a
            // SystemAccessKey; any other source is ignored.
            if (e.OriginalSource is Button { CommandParameter: ServiceDefinitions.SystemAccessKey key })
            {
                EditAcl(key);
            }
        }        

        private async void EditAcl(ServiceDefinitions.SystemAccessKey aclKey)
        {
            var aclInfo = ViewModel.GetSystemAcl(aclKey);
            // A null result means the view model has no access list for this key, so no dialog
            // opens.
            if (aclInfo == null) return;

            // Get a new instance of ServiceClient, to ensure we pick up latest Uri/API key
            var service = ((App)Application.Current).GetServiceOrCreateInstance<PelroLor.Downloader.App.Services.ServiceClient>();
            var aclDialog = new PelroLor.Downloader.App.UserControls.AclDialog(aclInfo.Label, aclInfo.Entries, service);
            var result = await this.ShowDialog(aclDialog);
            // Only the primary button saves; any other result discards the edits made in the
            // dialog.
            if (result != ContentDialogResult.Primary) return;

            await ViewModel.SaveSystemAclAsync(aclInfo, aclDialog.AccessEntries);
        }

        private async void AppRemove_Click(object sender, RoutedEventArgs e)
        {
            // The button's CommandParameter carries the app id as a string; a missing or
            // non-string parameter skips the whole handler.
            if (e.OriginalSource is Button { CommandParameter: string id })
            {
                var appInfo = ViewModel.GetAppCredential(id);
                if (appInfo == null) return;

                var dialog = new ContentDialog
                {
                    Title = $"Delete App '{appInfo.Label}' permanently?",
                    Content = "This action cannot be undone!",
                    PrimaryButtonText = "Delete",
                    CloseButtonText = "Cancel",
                    XamlRoot = this.XamlRoot
                };

                // Primary is the Delete button, so Cancel or dismissing the dialog leaves the
                // credential untouched.
                if (await dialog.ShowAsync() == ContentDialogResult.Primary)
                {
                    // A failed delete is reported as a message that includes the exception text,
                    // so the user sees the outcome either way.
                    try
                    {
                        // Remove from ViewModel and update settings
                        await ViewModel.DeleteAppCredentialAsync(appInfo);
                        await PelroLor.Downloader.App.Helpers.NotificationHelper.ShowMessageAsync($"{appInfo.Label} has been deleted.");
                    }
                    catch (Exception ex)
                    {
                        await PelroLor.Downloader.App.Helpers.NotificationHelper.ShowMessageAsync($"Failed to delete {appInfo.Label}, details: {ex.Message}");
                    }
                }
            }
        }

        private async void NewApp_Click(object sender, RoutedEventArgs e)
        {
            // Open add app dialog
            var appDialog = new PelroLor.Downloader.App.UserControls.OAuthAppDialog(null);
            var result = await this.ShowDialog(appDialog);
            // Only a primary-button result saves the entered credentials; cancelling adds nothing.
            if (result != ContentDialogResult.Primary) return;

            // Update the viewModel
            await ViewModel.SaveAppCredentialAsync(appDialog.Credentials);
        }
    }
}
