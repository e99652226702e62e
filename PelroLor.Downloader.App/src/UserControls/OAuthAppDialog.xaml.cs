/*
 * Edits a private copy of an app credential (label, consumer key, consumer secret) and enables the
 * dialog's primary button only while all three are non-blank. The constructor copies the given
 * credential's fields into a new view model, so the caller's object is left unchanged. Each
 * property setter writes through to that copy and then re-checks the button state.
 */
using PelroLor.Downloader.App.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace PelroLor.Downloader.App.UserControls;

public sealed partial class OAuthAppDialog : ContentDialog
{
    public AppCredentialViewModel Credentials { get; private set; }

    public string ConsumerKey
    {
        get { return Credentials.ConsumerKey; }
        set
        {
            // Id is overwritten with the key, so the Id always tracks the consumer key once it is
            // edited.
            Credentials.Id = value;
            Credentials.ConsumerKey = value;
            SetPrimaryButtonState();
        }
    }

    public string ConsumerSecret
    {
        get { return Credentials.ConsumerSecret; }
        set
        {
            Credentials.ConsumerSecret = value;
            SetPrimaryButtonState();
        }
    }

    public string UserLabel
    {
        get { return Credentials.Label; }
        set
        {
            Credentials.Label = value;
            SetPrimaryButtonState();
        }
    }

    public OAuthAppDialog(AppCredentialViewModel credentials = null)
    {
        Credentials = new AppCredentialViewModel();
        if (credentials != null)
        {
            Credentials.Id = credentials.Id;
            Credentials.Label = credentials.Label;
            Credentials.ConsumerKey = credentials.ConsumerKey;
            Credentials.ConsumerSecret = credentials.ConsumerSecret;
        }
        InitializeComponent();
    }

    private void SetPrimaryButtonState()
    {
        // Whitespace counts as empty. For example, key "abc", secret "  " and label "x" leave the
        // button disabled.
        IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(ConsumerKey)
            && !string.IsNullOrWhiteSpace(ConsumerSecret)
            && !string.IsNullOrWhiteSpace(UserLabel);
    }
}
