namespace PelroLor.Downloader.ServiceDefinitions.Common;

/// <summary>
/// The kinds of download source; a connection's providertype holds the member's name.
/// </summary>
public enum ProviderType
{
    Salesforce,
    HtmlIndex
}
