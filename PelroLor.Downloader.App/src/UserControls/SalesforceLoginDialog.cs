/*
 * Runs a Salesforce OAuth sign-in inside a web view dialog. Construction starts loading app
 * credentials from the service client. If any credentials come back, they fill the app choices,
 * and each change of the selected app sets the helper's app id and reloads the login URL. If none
 * come back, the default login URL loads directly. When a successful navigation reaches the
 * callback URI, the helper parses it, the login is flagged complete and the dialog hides; other
 * pages are either collapsed or have the default username filled in.
 */
namespace PelroLor.Downloader.App.UserControls;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.UI.Xaml.Controls;

public class SalesforceLoginDialog : WebViewDialog
{
    public SalesforceOAuth2Helper OAuthHelper { get; private set; }

    /// <summary>
    /// Set only after the callback parses without error; the dialog hides on failure too, so
    /// callers must check this flag.
    /// </summary>
    public bool IsLoginCompleted { get; private set; }

    public string? DefaultUsername { get; set; }

    [Obsolete]
    public SalesforceLoginDialog(string? instanceUrl = null)
    {
        DialogTitle = "Add or update Salesforce connection";
        this.OAuthHelper = new SalesforceOAuth2Helper(null, instanceUrl);

        // Not awaited: it runs to its first await and returns, so the web view's source is set
        // later, from the credential request's continuation.
        this.InitializeAsync();
        this.WebView.NavigationCompleted += this.WebView_NavigationCompleted;
    }

    private async void InitializeAsync()
    {
        try
        {
            var response = await ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<ServiceClient>().GetAppCredentialListAsync();

            if (response.Credentials?.Count > 0)
            {
                // The empty key becomes a null app id in the property handler below.
                var apps = new Dictionary<string, string> { { string.Empty, "(Internal - DEPRECATED)" } };

                foreach (var credential in response.Credentials)
                {
                    // Add throws on a repeated credential id, which the catch below reports as a
                    // retrieval failure.
                    apps.Add(credential.Id, credential.Label);
                }

                this.AppOptions = apps;

                this.PropertyChanged += this.SalesforceLoginDialog_PropertyChanged;

                // A value chosen before subscription would never reach the handler, so the change
                // is raised by hand to load its URL.
                if (!string.IsNullOrEmpty(this.SelectedApp))
                {
                    this.OnPropertyChanged(nameof(this.SelectedApp));
                }
                else
                {
                    this.SelectedApp = response.Credentials[0].Id;
                }
            }
            else
            {
                this.SetUrl();
            }
        }
        catch (Exception ex)
        {
            await NotificationHelper.ShowMessageAsync($"Failed to retrieve available Apps: {ex.Message}");
        }
    }

    private void SalesforceLoginDialog_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.SelectedApp))
        {
            this.OAuthHelper.AppId = string.IsNullOrWhiteSpace(this.SelectedApp) ? null : this.SelectedApp;
            this.SetUrl();
        }
    }

    private async void SetUrl()
    {
        try
        {
            var url = await this.OAuthHelper.GetLoginUri();

            this.WebView.Source = url;
        }
        catch (Exception ex)
        {
            await NotificationHelper.ShowMessageAsync($"Failed to construct Salesforce login URL: {ex.Message}");
        }
    }

    private async void WebView_NavigationCompleted(WebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
    {
        if (args.IsSuccess && this.OAuthHelper.IsCallBackUri(sender.Source))
        {
            sender.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

            try
            {
                // Any failure here leaves the login flagged incomplete.
                await this.OAuthHelper.ParseUrlQuery(sender.Source);
                this.IsLoginCompleted = true;
            }
            catch (Exception ex)
            {
                await NotificationHelper.ShowMessageAsync($"Failed to parse Salesforce authentication response. Details: {ex.Message}");
            }

            this.Hide();
        }
        else if (sender.Source.LocalPath == "/_ui/identity/oauth/ui/AuthorizationPage" && string.IsNullOrEmpty(sender.Source.Query) && string.IsNullOrEmpty(sender.Source.Fragment))
        {
            // The authorization page with no query or fragment is hidden from the user.
            sender.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        else if (!string.IsNullOrEmpty(this.DefaultUsername))
        {
            // Escape the username to prevent breaking out of the string literal in the script
            var safeUsername = System.Web.HttpUtility.JavaScriptStringEncode(this.DefaultUsername);

            // Pre-fill the username field if a login form is shown
            this.WebView.ExecuteScriptAsync($"var u = document.getElementById('username'); if (u) u.value = '{safeUsername}';");
        }
    }
}
