/*
 * Holds app-wide state around a dependency-injection provider that is rebuilt whenever the
 * connection changes, while the logger and AppConfig are created once and reused across every
 * rebuild. gRPC clients and the service classes that use them are registered only while ServiceUrl
 * is set, so ConnectService and DisconnectService set or clear the URL, rebuild the provider and
 * swap the window's page. Unhandled exceptions are moved onto the UI thread, logged and shown in a
 * dialog that can open a support email. Notification clicks bring the window forward and may open
 * a connection by id. mainWindow is null until OnLaunched, and ConnectService, DisconnectService
 * and Dispatch dereference it.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using static PelroLor.Downloader.ServiceDefinitions.ConnectionChannel;
using static PelroLor.Downloader.ServiceDefinitions.SystemChannel;
using static PelroLor.Downloader.ServiceDefinitions.UpdateChannel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppNotifications;
using Serilog;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.ApplicationModel.Email;
using Windows.UI.Core;
using Windows.UI.Popups;
using WinRT.Interop;

namespace PelroLor.Downloader.App
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Microsoft.UI.Xaml.Application
    {
        IServiceProvider serviceProvider;
        ILogger logger;
        AppConfig appConfig;
        AppWindow mainWindow;
        /// <summary>
        /// Read each time the interceptor factory in ConfigureServices runs, not when that factory
        /// is built, because the lambda captures the instance rather than a copy of the token.
        /// </summary>
        string authToken;
        public string ServiceUrl { get; private set; }
        
        /// <summary>
        /// False before OnLaunched has created the window.
        /// </summary>
        public bool IsActive => mainWindow?.IsActive == true;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            InitializeComponent();
            UnhandledException += Application_UnhandledException;         
            AppNotificationManager.Default.NotificationInvoked += NotificationManager_NotificationInvoked;
            AppNotificationManager.Default.Register();
            // Runs before OnLaunched with ServiceUrl null, so only AppConfig and the logger are
            // registered, and the logger exists for every later call.
            serviceProvider = ConfigureServices();
        }

        public void DisconnectService()
        {
            logger.Information($"Disconnecting from service {ServiceUrl}.");
            mainWindow.LoadServicePage();
            // Cleared before the rebuild so ConfigureServices skips every gRPC registration.
            ServiceUrl = null;
            serviceProvider = ConfigureServices();
        }

        public void ConnectService(string url, string token)
        {
            // The token and URL must be set before ConfigureServices, which reads both, and the
            // new provider is in place before the main page loads.
            authToken = token;
            ServiceUrl = url;
            serviceProvider = ConfigureServices();
            mainWindow.LoadMainPage();
            var urlObj = new Uri(ServiceUrl);
            ServiceMRU.AddLatest(urlObj.Host, urlObj.Port);
            logger.Information($"Connected service {ServiceUrl}.");
        }

        /// <summary>
        /// Returns the registered service, or builds T by filling its constructor parameters from
        /// the current provider.
        /// </summary>
        public T GetServiceOrCreateInstance<T>() => ActivatorUtilities.GetServiceOrCreateInstance<T>(serviceProvider);

        public IntPtr GetNativeMainWindowHandle() => WindowNative.GetWindowHandle(mainWindow);

        /// <summary>
        /// The returned bool is ignored; the handler runs later on the window's UI thread.
        /// </summary>
        public void Dispatch(DispatcherQueueHandler handler) => mainWindow.DispatcherQueue.TryEnqueue(handler);

        public async Task ShowErrorWithSupportMail(string error)
        {
            // Before a window exists no dialog is shown, so an early error is only logged.
            if (mainWindow != null)
            {
                MessageDialog dialog = new (error);
                // Desktop WinUI needs the owner window handle set on a MessageDialog before
                // ShowAsync.
                InitializeWithWindow.Initialize(dialog, GetNativeMainWindowHandle());
                dialog.Commands.Add(new UICommand("Close"));
                dialog.Commands.Add(new UICommand("Email PelroLor Support", (command) => ComposeErrorEmail(error ?? "")));
                // With both indexes at 0, Enter and Escape both choose Close.
                dialog.DefaultCommandIndex = 0;
                dialog.CancelCommandIndex = 0;
                await dialog.ShowAsync();
            }
        }

        private async void Application_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            // Marking it handled keeps the process running after the dialog.
            e.Handled = true;
            
            try
            {
                // If this lookup throws InvalidOperationException, the catch below swallows it and
                // handling continues on the current thread.
                CoreDispatcher dispatcher = CoreApplication.MainView.CoreWindow.Dispatcher;
                if (!dispatcher.HasThreadAccess)
                {
                    // The repeated call runs on the dispatcher thread, where HasThreadAccess is
                    // true, so it falls through to logging and the dialog.
                    await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => Application_UnhandledException(sender, e));
                    return;
                }
            }
            catch (InvalidOperationException)
            {
            }

            // The logger is null only if the exception comes before the constructor's
            // ConfigureServices finishes.
            if (logger != null)
            {
                logger.Error("Unhandled exception: " + e.Exception.Message + " " + e.Message);
            }
            await ShowErrorWithSupportMail("An unexpected error has occurred. " + e.Exception.Message + " " + e.Message);
        }

        private async void ComposeErrorEmail(string error)
        {
            var packageVersion = Package.Current.Id.Version;
            var msg = $"PelroLor Downloader {packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision} error";
            // Two leading line breaks leave the top of the body free for the user's own text above
            // the error.
            var emailMessage = new EmailMessage
            {
                Body = "\r\n\r\n" + error,
                Subject = msg,
            };

            var emailRecipient = new EmailRecipient("support@vendor.example");
            emailMessage.To.Add(emailRecipient);
            await EmailManager.ShowComposeNewEmailAsync(emailMessage);
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used such as when the application is launched to open a specific file.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // Until this runs mainWindow is null, which the null checks in
            // ShowErrorWithSupportMail and NotificationManager_NotificationInvoked guard against.
            mainWindow = new AppWindow();
            mainWindow.Activate();
            mainWindow.LoadServicePage();
        }


        private void NotificationManager_NotificationInvoked(AppNotificationManager sender, AppNotificationActivatedEventArgs e)
        {
            if (mainWindow != null)
            {
                // Work is moved to the UI thread before touching the window.
                Dispatch(() =>
                {
                    mainWindow.Activate();
                    // Argument is the raw string; Arguments is its parsed key-value form, checked
                    // for a connectionId key.
                    if (!(string.IsNullOrEmpty(e.Argument)))
                    {
                        var dict = e.Arguments;

                        if (dict.ContainsKey("connectionId"))
                        {
                            mainWindow.TryLoadConnection(dict["connectionId"]);
                        }
                    }
                });
            }
        }

        private IServiceProvider ConfigureServices()
        {
            var serviceCollection = new ServiceCollection();

            // The ??= keeps the same AppConfig and logger across every rebuild, so settings and
            // log output survive connect and disconnect.
            appConfig ??= new AppConfig();
            _ = serviceCollection.AddSingleton(appConfig);

            logger ??= ConfigureLogging(appConfig.Settings);

            _ = serviceCollection.AddSingleton(logger);

            if (!string.IsNullOrWhiteSpace(ServiceUrl))
            {

                // Each client the factory creates gets a fresh interceptor carrying the token
                // current at that moment.
                Func<Grpc.Core.Interceptors.Interceptor> interceptor = () => new ServiceAuthInterceptor(authToken);
                Action<Grpc.Net.Client.GrpcChannelOptions> channelOpts = (Grpc.Net.Client.GrpcChannelOptions opt) =>
                {
                    // int.MaxValue lifts the default 4 MB receive cap of Grpc.Net so large
                    // messages are not rejected.
                    opt.MaxReceiveMessageSize = int.MaxValue;
                    opt.MaxSendMessageSize = int.MaxValue;
                };

                _ = serviceCollection
                    .AddGrpcClient<ConnectionChannelClient>(o => {
                        o.Address = new Uri(ServiceUrl);
                        o.ChannelOptionsActions.Add(channelOpts);
                    })
                    .ConfigureChannel(o =>
                    {
                        // Each channel gets its own handler, and DisposeHttpClient makes the
                        // channel dispose it when the channel is disposed.
                        o.HttpHandler = SslCertificateHelper.CreateHttpHandler();
                        o.DisposeHttpClient = true;
                    })
                    .AddInterceptor(Grpc.Net.ClientFactory.InterceptorScope.Client, interceptor);

                _ = serviceCollection
                    .AddGrpcClient<UpdateChannelClient>(o => {
                        o.Address = new Uri(ServiceUrl);
                        o.ChannelOptionsActions.Add(channelOpts);
                    })
                    .ConfigureChannel(o =>
                    {
                        o.HttpHandler = SslCertificateHelper.CreateHttpHandler();
                        o.DisposeHttpClient = true;
                    })
                    .AddInterceptor(Grpc.Net.ClientFactory.InterceptorScope.Client, interceptor);

                _ = serviceCollection
                    .AddGrpcClient<SystemChannelClient>(o => {
                        o.Address = new Uri(ServiceUrl);
                        o.ChannelOptionsActions.Add(channelOpts);
                    })
                    .ConfigureChannel(o =>
                    {
                        o.HttpHandler = SslCertificateHelper.CreateHttpHandler();
                        o.DisposeHttpClient = true;
                    })
                    .AddInterceptor(Grpc.Net.ClientFactory.InterceptorScope.Client, interceptor);

                // Scoped services resolved straight from the root provider live as long as that
                // provider, so a rebuild yields new instances.
                _ = serviceCollection.AddScoped<ServiceClient>();
                _ = serviceCollection.AddScoped<PaymentService>();
                _ = serviceCollection.AddScoped<Statuses>();
            }

            return serviceCollection.BuildServiceProvider();
        }

        private ILogger ConfigureLogging(AppConfig.AppSettings settings)
        {
            var VERSION = AppConfig.GetVersionString();
            var dataDir = AppConfig.GetDataDirPath();
            var logsDir = "Downloader_Logs";
            // One file a day (log-yyyyMMdd.txt), so the retention limit deletes the oldest days.
            var logFilePath = System.IO.Path.Combine(dataDir, logsDir, "log-.txt");

            // Once a day's file reaches 1 GB, further events that day are dropped because
            // rollOnFileSizeLimit is not set; shared lets several processes write the same file.
            ILogger log = new LoggerConfiguration()
               .MinimumLevel.Is(settings.SerilogEventLevel())
               .Enrich.FromLogContext()
               .WriteTo.File(logFilePath,
                       rollingInterval: RollingInterval.Day,
                       fileSizeLimitBytes: 1073741824, //1GB
                       shared: true,
                       retainedFileCountLimit: settings.MaximumLogDays)
               .CreateLogger();

            // Written once per process, since ConfigureServices reuses the existing logger.
            log.Information("PelroLor.Downloader.App starting, v" + VERSION);
            log.Information($"Log level: {settings.LogLevel}. Retaining for {settings.MaximumLogDays} days.");

            return log;
        }
    }
}
