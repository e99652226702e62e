/*
 * A content dialog that shows a web page in a WebView2 and shows the current URL, with an HTTPS
 * flag, as bindable properties. The constructor points WebView2's user data folder at a temp
 * directory before the control is created. It then links navigation and closing events. Each
 * navigation start updates DisplayUrl, which sends change notices for it and for IsHttps through
 * the app's Dispatch. AppOptions likewise controls AppRowHeight. When the dialog closes, the
 * browser cache and cookies are cleared through DevTools protocol calls.
 */
using PelroLor.Downloader.App.Services;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using PInvoke;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using PelroLor.Downloader.ServiceDefinitions;
using Environment = System.Environment;

namespace PelroLor.Downloader.App.UserControls;

public partial class WebViewDialog : ContentDialog, INotifyPropertyChanged
{
    private const string WEBVIEW2_UDF_ENVVAR = "WEBVIEW2_USER_DATA_FOLDER";
    private const string WEBVIEW2_TEMPDIR    = "EBWebView";
    
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raising happens through App.Dispatch, so bound controls get the notice through the app
    /// rather than directly on the calling thread.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        ((App)Application.Current).Dispatch(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    public string DialogTitle { get; set; }

    private Dictionary<String, String> _appOptions = new();
    private string? _displayUrl;

    /// <summary>
    /// IsHttps depends on this value, so the setter also sends a notice for IsHttps.
    /// </summary>
    public string? DisplayUrl {
        get => _displayUrl;
        protected set {
            _displayUrl = value;
            OnPropertyChanged("DisplayUrl");
            OnPropertyChanged("IsHttps");
        }
    }

    public bool IsHttps => !string.IsNullOrEmpty(DisplayUrl) && DisplayUrl.ToLower().StartsWith("https://");

    protected WebView2 WebView => webView;
    
    /// <summary>
    /// The setter also sends a notice for AppRowHeight, because the row height depends on how many
    /// entries there are.
    /// </summary>
    protected Dictionary<String, String> AppOptions { 
        get => _appOptions;
        set {
            _appOptions = value;
            OnPropertyChanged("AppOptions");
            OnPropertyChanged("AppRowHeight");
        }
    }

    private string? _selectedApp = default;
    public string? SelectedApp
    {
        get => _selectedApp;
        set
        {
            // A notice is sent only when the value really changes.
            if ( _selectedApp != value)
            {
                _selectedApp = value;
                OnPropertyChanged("SelectedApp") ;
            }
        }
    }

    private GridLength _appRowHidden = new GridLength(0);
    private GridLength _appRowVisible = new GridLength(40);
    
    /// <summary>
    /// A null or empty AppOptions collapses the row to 0; two entries, for example, give a fixed
    /// height of 40.
    /// </summary>
    protected GridLength AppRowHeight => (AppOptions?.Count ?? 0) <= 0 ? _appRowHidden : _appRowVisible;

    public WebViewDialog()
    {
        // WinUI3 creates WebView2 in the App folder. On first launch this
        // fails because we're using per-machine installs. Configure WebView
        // to run in LocalAppData in the temp folder
        ConfigureWebViewTempFiles();
        
        // Must run after ConfigureWebViewTempFiles, because InitializeComponent creates the
        // webView that reads the user data folder setting.
        InitializeComponent();

        Closing += WebViewDialog_Closing;
        webView.NavigationStarting += WebView_NavigationStarting;
    }

    public void SetLocation(Uri location)
    {
        // Setting Source starts a navigation, which raises NavigationStarting and so updates
        // DisplayUrl.
        webView.Source = location;
    }

    private void ConfigureWebViewTempFiles()
    {
        // Use LocalAppData Temp folder as the temp location
        var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
            Assembly.GetExecutingAssembly().GetName().Name);
        // The variable applies to the whole process, so every WebView2 created later in this
        // process uses %TEMP%\<assembly name> as its user data folder.
        Environment.SetEnvironmentVariable(WEBVIEW2_UDF_ENVVAR, tempDir);
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Hide();
    }

    private void WebView_NavigationStarting(WebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // Runs on every navigation, including redirects, so DisplayUrl follows the page being
        // loaded.
        DisplayUrl = args.Uri;
    }

    private async void WebViewDialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // CoreWebView2 is null if the control never initialized, and then there is nothing to
        // clear.
        if (webView.CoreWebView2 is not null)
        {
            await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
            // Clear local storage. Note: No UI provided to repopulate.
            await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCookies", "{}");
            // Cookies are cleared through both the Network and Storage DevTools domains.
            await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Storage.clearCookies", "{}");
        }
    }

}
