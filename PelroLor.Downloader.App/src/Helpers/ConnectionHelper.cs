/*
 * Provider type name constants; the HTML index one is taken from the ProviderType enum member
 * name.
 */
using PelroLor.Downloader.ServiceDefinitions;
using PelroLor.Downloader.ServiceDefinitions.Common;

namespace PelroLor.Downloader.App.Helpers
{
    public class ConnectionHelper
    {
        public const string ProviderTypeSalesforce = "Salesforce";
        public const string ProviderTypeHtmlIndex = nameof(ProviderType.HtmlIndex);

    }
}
