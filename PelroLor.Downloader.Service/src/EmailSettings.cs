/*
 * Holds the email notification options bound from the EmailSettings configuration section; TLS is
 * required unless configured otherwise.
 */
namespace PelroLor.Downloader.Service
{
    public class EmailSettings
    {
        public bool EnableEmailNotification { get; set; }
        public string MailFrom { get; set; } = "";
        public string MailTo { get; set; } = "";
        public string MailServer { get; set; } = "";
        public bool MailTlsRequired { get; set; } = true;
    }
}
