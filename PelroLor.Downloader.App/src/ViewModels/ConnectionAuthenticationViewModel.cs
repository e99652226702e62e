/*
 * Builds a Connection either from HTTP/S form input or from a Salesforce OAuth helper, and sends
 * it to the service client for authentication. On success it raises Authenticated with the
 * connection the service returns. Failures are logged and shown to the user as a message, not
 * rethrown, so a caller awaiting either method never sees the exception and gets no Authenticated
 * event. The upsert methods do not call SetWorking themselves, so the caller must toggle the
 * loading state around them.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;

using Serilog;

namespace PelroLor.Downloader.App.ViewModels;

public class ConnectionAuthenticationViewModel(ILogger logger, ServiceClient serviceClient) : BindableBase
{
    private bool _showAddNew = true;
    private bool _showLoading;
    private ILogger logger = logger;
    private ServiceClient serviceClient = serviceClient;

    public event EventHandler<Connection> Authenticated;

    public bool ShowAddNew
    {
        get => _showAddNew;
        private set => Set(ref _showAddNew, value);
    }

    public bool ShowLoading
    {
        get => _showLoading;
        private set => Set(ref _showLoading, value);
    }

    /// <summary>
    /// Keeps the two flags as opposites; for example, SetWorking(true) sets ShowLoading true and
    /// ShowAddNew false.
    /// </summary>
    public void SetWorking(bool isWorking)
    {
        ShowLoading = isWorking;
        ShowAddNew = !isWorking;
    }

    public async Task UpsertHttpConnectionAsync(string connectionName, string baseUrl, string userName,
        string userSecret)
    {
        try
        {
            var connection = new Connection
            {
                Name = connectionName,
                Baseurl = baseUrl,
                Username = userName ?? string.Empty,
                Secret = userSecret ?? string.Empty,
                Providertype = "HtmlIndex",
                Providerapp = string.Empty //The app key depends on the user session.
            };

            // The returned connection replaces the local one, so subscribers receive what the
            // service sent back rather than the form values.
            connection = await serviceClient.AuthenticateConnectionAsync(connection);

            Authenticated?.Invoke(this, connection);
            return;
        }
        catch (Exception e)
        {
            logger.Error(e, $"{nameof(UpsertHttpConnectionAsync)}: failed to add HTTP/S connection.");
            await NotificationHelper.ShowMessageAsync($"Failed to add HTTP/S connection. Details: {e.Message}");
        }
    }

    public async Task UpsertSalesforceConnectionAsync(SalesforceOAuth2Helper oauthHelper)
    {
        try
        {
            // The org id becomes the connection Id, while the HTTP/S path leaves Id unset.
            var connection = new Connection
            {
                Id = oauthHelper.OrgId,
                Name = oauthHelper.OrgName,
                Baseurl = oauthHelper.InstanceUrl,
                Username = oauthHelper.UserName,
                Secret = oauthHelper.RefreshToken,
                Providertype = "Salesforce",
                Providerapp = oauthHelper.AppId ?? string.Empty
            };
            connection = await serviceClient.AuthenticateConnectionAsync(connection);

            Authenticated?.Invoke(this, connection);
            return;
        }
        catch (Exception e)
        {
            logger.Error(e, $"{nameof(UpsertSalesforceConnectionAsync)}: failed to add Salesforce connection.");
            await NotificationHelper.ShowMessageAsync($"Failed to add Salesforce connection. Details: {e.Message}");
        }
    }
}
