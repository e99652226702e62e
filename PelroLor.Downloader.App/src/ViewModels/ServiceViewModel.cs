/*
 * Backs the service connection form: it holds the typed host and port, builds an https URL from
 * them, checks the input, and then authenticates and connects the app to that URL. The form starts
 * with the first most-recently-used entry, if there is one. An AuthenticationHelper is created
 * lazily from the current URL and discarded whenever the host or port changes, so at its next use
 * the helper is built for the URL then in effect.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.App.Views;
using PelroLor.Downloader.ServiceDefinitions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;

namespace PelroLor.Downloader.App.ViewModels
{
    public class ServiceViewModel : BindableBase
    {
        private ILogger logger;

        /// <summary>
        /// Null until first use; the host and port setters reset it.
        /// </summary>
        private AuthenticationHelper _authHelper; 
        private AuthenticationHelper AuthHelper
        {
            get
            {
                if (_authHelper == null)
                {
                    _authHelper = new AuthenticationHelper(this.ServiceUrl);
                }
                return _authHelper;
            }
        }

        public string ServiceHost
        {
            get => _serviceHost;
            set
            {
                _serviceHost = value;
                _authHelper = null;
                OnPropertyChanged(nameof(ServiceHost));
                OnPropertyChanged(nameof(ServiceUrl));
            }
        }
        public string ServicePort
        {
            // Unparsable text is stored as -1 and read back as "", so "abc" leaves ServiceUrl
            // ending in a bare colon. A typed "-5" also reads back as "".
            get => _servicePort < 0 ? "" : _servicePort.ToString();
            set
            {
                if (int.TryParse(value, out int port))
                {
                    _servicePort = port;
                }
                else
                {
                    _servicePort = -1;
                }
                _authHelper = null;
                OnPropertyChanged(nameof(ServicePort));
                OnPropertyChanged(nameof(ServiceUrl));
            }
        }
        public string ServiceUrl => "https://" + ServiceHost + ":" + ServicePort;
        public List<ServiceMRU.ServiceHost> ServiceMRUList { get; private set; }
        public bool SaveCredentialsOnConnect { get; set; }

        private string _serviceHost = "";
        private int _servicePort = -1;

        public ServiceViewModel(ILogger logger)
        {
            this.logger = logger;
            
            ServiceMRUList = ServiceMRU.Get();
            if (ServiceMRUList.Count > 0)
            {
                var mru = ServiceMRUList.First();
                ServiceHost = mru.HostName;
                ServicePort = mru.PortNumber.ToString();
            }
        }


        /// <summary>
        /// Each failed check throws and is caught below, so only the first problem is shown,
        /// prefixed with "Unable to connect: ".
        /// </summary>
        public async Task<bool> Validate()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ServiceHost))
                {
                    throw new Exception("Host is required");
                }

                // The -1 stored for unparsable input fails here, while 0 passes this range check.
                if (_servicePort < 0 || _servicePort > 65535)
                {
                    throw new Exception("Port must be between 0 and 65535");
                }

                if (Uri.CheckHostName(ServiceHost) == UriHostNameType.Unknown)
                {
                    throw new Exception("Host is not valid");
                }
            }
            catch (Exception ex)
            {
                await NotificationHelper.ShowMessageAsync("Unable to connect: " + ex.Message);
                return false;
            }
            return true;
        }

        public System.Net.ICredentials GetDefaultCredentials()
        {
            return AuthHelper.GetDefaultCredentials();
        }
        /// <summary>
        /// Credentials are saved only after Authenticate and ConnectService both return, only when
        /// SaveCredentialsOnConnect is set, and only for a NetworkCredential. If Authenticate
        /// throws, nothing is connected or saved.
        /// </summary>
        public async Task Connect(System.Net.ICredentials credentials)
        {
            string token = await AuthHelper.Authenticate(credentials);
            ((App)App.Current).ConnectService(ServiceUrl, token);
            if (SaveCredentialsOnConnect && credentials is System.Net.NetworkCredential networkCredential)
            {
                AuthHelper.SaveCredentials(networkCredential);
            }
        }

    }
}
