/*
 * Holds the input for an HTTP/S connection dialog and validates it, showing the problems as one
 * combined error string. Setting ProviderName or BaseUrl checks that field at once, while the
 * username and secret are checked only when the primary button is clicked. Each check removes its
 * own earlier entry from a shared error map, adds a new one if the input fails, and announces that
 * ErrorMessage has changed. The primary click runs all three checks and keeps the dialog open
 * while any error remains.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PelroLor.Downloader.App.UserControls;

public sealed partial class HttpConnectionDialog : ContentDialog, INotifyPropertyChanged
{
    public string? ProviderName
    {
        get => _providerName;
        set
        {
            _providerName = value;
            ValidateProviderName();
        }
    }

    public string? BaseUrl
    {
        get => _baseUrl;
        set
        {
            _baseUrl = value;
            ValidateUrl();
        }
    }

    public string? UserName { get; set; }
    public string? UserSecret { get; set; }
    public string DialogTitle { get; set; } = "Add or update HTTP/S connection";
    public bool IsBaseDataReadonly { get; set; }
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// The event is raised through the app's Dispatch method rather than invoked directly.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        ((App)Microsoft.UI.Xaml.Application.Current).Dispatch(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    /// <summary>
    /// Keyed by the name of the validator that added the entry, so each validator can replace only
    /// its own message.
    /// </summary>
    private Dictionary<string, string> errors = new();
    private string? _providerName;
    private string? _baseUrl;

    public HttpConnectionDialog()
    {
        this.InitializeComponent();
    }

    public string ErrorMessage => string.Join(", ", errors.Values);

    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ValidateProviderName();
        ValidateUrl();
        ValidateCredentials();
        // Cancelling the primary click leaves the dialog open.
        if (errors.Count() > 0)
        {
            args.Cancel = true;
        }
    }
    private void ValidateProviderName()
    {
        if (errors.ContainsKey(nameof(ValidateProviderName)))
        {
            errors.Remove(nameof(ValidateProviderName));
        }
        if (string.IsNullOrEmpty(_providerName))
        {
            errors[nameof(ValidateProviderName)] = "Name is required";
        }
        OnPropertyChanged(nameof(ErrorMessage));
    }
    private void ValidateUrl()
    {
        if (errors.ContainsKey(nameof(ValidateUrl)))
        {
            errors.Remove(nameof(ValidateUrl));
        }
        // An absolute URI with an ftp scheme fails the scheme test, and a relative value such as
        // "files" fails TryCreate, so both record an error.
        var match = Uri.TryCreate(_baseUrl, UriKind.Absolute, out var uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        if (!match)
        {
            errors[nameof(ValidateUrl)] = "A valid HTTP/S URL is required";
        }
        OnPropertyChanged(nameof(ErrorMessage));
    }
    private void ValidateCredentials()
    {
        if (errors.ContainsKey(nameof(ValidateCredentials)))
        {
            errors.Remove(nameof(ValidateCredentials));
        }
        // Fails when exactly one of the two is filled; both blank or both filled pass.
        if ((!string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(UserSecret)) || (string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserSecret)))
        {
            errors[nameof(ValidateCredentials)] = "Username/password must both be provided or blank";
        }
        OnPropertyChanged(nameof(ErrorMessage));
    }


}
