namespace PelroLor.Downloader.ServiceDefinitions.Common;

public static class Constants
{
    /// <summary>
    /// Salesforce's display value for the authorize page in a touch-friendly layout.
    /// </summary>
    public const string SF_OAUTH_DISPLAY_TOUCH = "touch";
}
