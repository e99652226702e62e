/*
 * Shows a dialog for picking a Salesforce OAuth2 app and signing in through the system browser.
 * App credentials are loaded from ServiceClient into AppOptions, and the chosen id is pushed into
 * the OAuth helper's AppId. When the primary button is clicked, the dialog opens the helper's
 * login URI and waits on a local callback listener that the dialog and helper share. A returned
 * callback URL is handed to the helper, which marks the login complete and hides the dialog. Load
 * or login failures are reported through NotificationHelper.
 */
using CommunityToolkit.WinUI.UI.Controls;

using Windows.UI.Popups;
using PelroLor.Downloader.App.Helpers;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using System.Diagnostics;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;

namespace PelroLor.Downloader.App.UserControls;

public partial class SalesforceConnectionDialog : ContentDialog, INotifyPropertyChanged
{
    /// <summary>
    /// The callback listener is built from the configured port and timeout, then shared with the
    /// helper so both refer to the same listener.
    /// </summary>
    public SalesforceConnectionDialog(string? instanceUrl = null)
    {
        InitializeComponent();

        var config = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<AppConfig>();
        CallbackListener = new OAuth2CallbackListener(config.Settings.OAuth2CallbackPort, config.Settings.OAuth2Timeout);
        OAuthHelper = new SalesforceOAuth2Helper(CallbackListener, instanceUrl);

        // InitializeAsync is async void, so the constructor returns before the apps load; its own
        // catch handles failures by hiding the dialog.
        InitializeAsync();
    }

    public bool IsLoginCompleted { get; private set; }
    public SalesforceOAuth2Helper OAuthHelper { get; private set; }

    protected Dictionary<string, string> AppOptions
    {
        get => _appOptions;
        set
        {
            _appOptions = value;
            OnPropertyChanged(nameof(AppOptions));
        }
    }

    public string DialogTitle { get; set; } = "Add or update Salesforce connection";
    private PelroLor.Downloader.App.Services.OAuth2CallbackListener CallbackListener;
    private string? _selectedApp;
    private bool _showLoading;
    private Dictionary<string, string> _appOptions = new Dictionary<string, string>();
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable WMC109 // Two-way databinding requires a ViewModel to declare a PropertyChanged event that implements INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore WMC109 // Two-way databinding requires a ViewModel to declare a PropertyChanged event that implements INotifyPropertyChanged
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword

    public string SelectedApp
    {
        get => _selectedApp;
        set
        {
            if (_selectedApp != value)
            {
                _selectedApp = value;
                OnPropertyChanged(nameof(SelectedApp));
            }
        }
    }

    
    public bool ShowLoading
    {
        get => _showLoading;
        set
        {
            if (_showLoading != value)
            {
                _showLoading = value;
                OnPropertyChanged(nameof(ShowLoading));
            }
        }
    }

    /// <summary>
    /// Raises the event through App.Dispatch instead of invoking it directly.
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        ((App)Microsoft.UI.Xaml.Application.Current).Dispatch(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Not awaited, so the handler returns at once; AuthenticateAsync's finally later resets
        // ShowLoading and the button.
        AuthenticateAsync();

        // Cancelling keeps the dialog open while login runs, and AuthenticateAsync hides it only
        // on success.
        args.Cancel = true;
        ShowLoading = true;
        IsPrimaryButtonEnabled = false;
    }

    async void InitializeAsync()
    {
        try
        {
            var client = ((App)Microsoft.UI.Xaml.Application.Current).GetServiceOrCreateInstance<ServiceClient>();
            var appCredentials = await client.GetAppCredentialListAsync();

            // A null list and an empty list both fall to the else branch.
            if ((appCredentials.Credentials?.Count ?? 0) > 0)
            {
                // ToDictionary throws if two credentials share an Id, which lands in the catch
                // below.
                AppOptions = appCredentials!.Credentials!.ToDictionary(a => a.Id, a => a.Label);
                // The handler is attached only now, so a SelectedApp set earlier never reached the
                // helper; the re-raise below pushes it through.
                PropertyChanged += SalesforceConnectionDialog_PropertyChanged;
                if (!string.IsNullOrEmpty(SelectedApp))
                {
                    OnPropertyChanged(nameof(SelectedApp));
                }
                else
                {
                    // Defaults to the first credential; the setter's change event sets
                    // OAuthHelper.AppId through the handler.
                    SelectedApp = appCredentials.Credentials[0].Id;
                }
            }
            else
            {
                Hide();

                await NotificationHelper.ShowMessageAsync("No OAuth2 Apps found. Please add one in Settings and try again.");
            }
        }
        catch (Exception exception)
        {
            Hide();

            await NotificationHelper.ShowMessageAsync($"Failed to retrieve available Apps: {exception.Message}");
        }
    }

    private void SalesforceConnectionDialog_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SelectedApp))
        {
            // Empty or whitespace selections become a null AppId.
            OAuthHelper.AppId = string.IsNullOrWhiteSpace(SelectedApp) ? null : SelectedApp;
        }
    }

    async Task AuthenticateAsync()
    {
        try
        {
            var loginUri = await OAuthHelper.GetLoginUri();
            // The listener starts waiting before the browser launches, so a fast redirect isn't
            // missed.
            var callbackTask = CallbackListener.AwaitCallbackAsync();
            Process.Start(new ProcessStartInfo(loginUri.ToString()) { UseShellExecute = true });
            // A result that isn't a Uri leaves the dialog open, with the button re-enabled by
            // finally.
            if(await callbackTask is Uri uri)
            {
                await OAuthHelper.ParseUrlQuery(uri); 
                IsLoginCompleted = true;
                Hide();
            }
        }
        catch (Exception exception)
        {
            await NotificationHelper.ShowMessageAsync($"Failed to perform Salesforce authentication. Details: {exception.Message}");
        }
        finally
        {
            ShowLoading = false;
            IsPrimaryButtonEnabled = true;
        }
    }

    private void ContentDialog_CloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Stops any pending callback wait; the dialog then closes as usual.
        CallbackListener.Cancel();
    }
}
