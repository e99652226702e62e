namespace PelroLor.Downloader.Service.Authorization
{
    /// <summary>
    /// Names of the authorization policies that Startup adds.
    /// </summary>
    public static class Policies
    {
        /// <summary>
        /// Windows (Negotiate) sign-in.
        /// </summary>
        public const string Login = "Login";

        /// <summary>
        /// A JWT issued by the service.
        /// </summary>
        public const string GRPC = "gRPC";

        /// <summary>
        /// The Application system ACL.
        /// </summary>
        public const string SystemConnect = "SystemConnect";

        /// <summary>
        /// The Configure system ACL.
        /// </summary>
        public const string SystemSettings = "SystemSettings";
    }
}
