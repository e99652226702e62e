namespace PelroLor.Downloader.Service.Authorization
{
    /// <summary>
    /// Names of the authorization policies that Startup adds.
    /// </summary>
    public static class Policies
    {
        /// <summary>
        /// The Configure system ACL.
        /// </summary>
        public const string SystemSettings = "SystemSettings";
    }
}
