using System;
using System.Net;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace PelroLor.Downloader.App.UserControls;

public sealed partial class AuthenticationDialog
{
	private readonly string hostName;

	private string _userName;

	private string _userSecret;

	public string ConnectText => "Enter your credentials to connect to " + hostName;

	public string UserName
	{
		get => _userName;
        set
        {
            _userName = value;
            SetPrimaryButtonState();
        }
    }

	public string UserSecret
	{
		get => _userSecret;
        set
        {
            _userSecret = value;
            SetPrimaryButtonState();
        }
    }

	public bool SaveCredentials { get; set; }

	public AuthenticationDialog(Uri uri, ICredentials defaultCredentials)
	{
		hostName = uri.Host;
		// Only the default credentials take the name from the running session; a NetworkCredential
		// supplies its own user and domain, and other credential types leave the name unset.
		if (CredentialCache.DefaultCredentials.Equals(defaultCredentials))
		{
			UserName = Environment.UserName;
			if (!string.IsNullOrEmpty(Environment.UserDomainName))
			{
				UserName = Environment.UserDomainName + "\\" + UserName;
			}
		}
		else
		{
			NetworkCredential networkCredential = defaultCredentials as NetworkCredential;
			if (networkCredential != null)
			{
				UserName = networkCredential.UserName;
				if (!string.IsNullOrEmpty(networkCredential.Domain))
				{
					UserName = networkCredential.Domain + "\\" + UserName;
				}
			}
		}
		InitializeComponent();
	}

	public NetworkCredential GetCredentials()
	{
		string domain = null;
		string username = UserName;
		// For example, CORP\alice yields domain CORP and user alice, while \alice yields a null
		// domain.
		if (username.Contains("\\"))
		{
			string[] userSplit = username.Split("\\");
			domain = (string.IsNullOrEmpty(userSplit[0]) ? null : userSplit[0]);
			username = userSplit[1];
		}
		return new NetworkCredential(username, UserSecret, domain);
	}

	private void SetPrimaryButtonState()
	{
		// Both fields need non-whitespace text before the primary button is enabled.
		base.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(UserSecret);
	}
}
