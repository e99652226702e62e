/*
 * Supplies a certificate check that accepts the service's server certificate only when its
 * subject, issuer and serial number equal fixed values, plus a handler factory that applies this
 * check.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace PelroLor.Downloader.App.Helpers
{
    /// <summary>
    /// Helper methods to control SSL certificate validation
    /// </summary>
    public class SslCertificateHelper
    {
        //Values check the App is connecting to the correct Service endpoints
        private const string VALID_SUBJECT = "CN=pelrolor.downloader";
        private const string VALID_ISSUER = "CN=PelroLorDevCA, O=PelroLor, OU=pelrolor.com";
        private const string VALID_SERIAL = "24B4E05DA88C6F90422B20C744FF0199";


        public static HttpMessageHandler CreateHttpHandler() 
        {
            return new HttpClientHandler { ServerCertificateCustomValidationCallback = ValidateDownloaderServiceCertificate };
        }


        /// <summary>
        /// The result depends only on these three fields, with chain and policy errors not
        /// consulted. The match is exact string equality, including the order and spacing of the
        /// name components.
        /// </summary>
        public static bool ValidateDownloaderServiceCertificate(HttpRequestMessage message, X509Certificate2 cert, X509Chain? chain, System.Net.Security.SslPolicyErrors errors)
        {
            return (cert.Subject.Equals(VALID_SUBJECT) && cert.Issuer.Equals(VALID_ISSUER) && cert.SerialNumber.Equals(VALID_SERIAL));
        }
    }
}
