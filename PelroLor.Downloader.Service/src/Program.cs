/*
 * Builds and runs the service host. CreateHostBuilder reads appsettings.json from the entry
 * assembly's folder, with command-line values layered on top, and binds the DownloaderSettings and
 * EmailSettings sections as options. It adds an event log provider on Windows and sets Kestrel to
 * listen over HTTPS on every address parsed from ListenAddress at ServicePort, then hands service
 * and middleware setup to Startup. Main applies UseWindowsService to that builder, then builds and
 * runs the host.
 */
using PelroLor.Downloader.Service.Utilities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;

namespace PelroLor.Downloader.Service
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var host = CreateHostBuilder(args)
                .UseWindowsService()    // note: replaces/clears logging
                .Build();

            // Blocks until the host is stopped.
            host.Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            // JSON application config files
            var builder = Host.CreateDefaultBuilder(args);

            builder.ConfigureAppConfiguration((context, config) =>
            {
                // use the Service assembly location, not CWD
                config.SetBasePath(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                // optional: false makes startup fail when appsettings.json is absent from the
                // assembly folder; reloadOnChange refreshes the configuration when the file is
                // edited.
                config.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);
                // Command-line values (e.g. --DownloaderSettings:ServicePort=5006) override the file.
                config.AddCommandLine(args);
            });

            // configuration
            builder.ConfigureServices((context, services) =>
            {
                // Binding through Configure means keys missing from the section keep the property
                // defaults, e.g. no ServicePort key leaves 5005.
                services.Configure<DownloaderSettings>(context.Configuration.GetSection($"{nameof(DownloaderSettings)}"));
                services.Configure<EmailSettings>(context.Configuration.GetSection($"{nameof(EmailSettings)}"));
            });

            // logging
            _ = builder.ConfigureLogging(logging =>
            {
                // baseline event log / will be reconfigured later, based on config
                if (OperatingSystem.IsWindows())
                {
                    logging.AddEventLog(eventLogSettings =>
                    {
                        // The event log source is the executing assembly's name, so entries appear
                        // under that name.
                        eventLogSettings.SourceName = Assembly.GetExecutingAssembly().GetName().Name;
                    });
                }
            });

            // server host (can't use gRPC template used by others), kestrel configuration
            builder.ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.ConfigureKestrel((context, services) =>
                {
                    // Kestrel settings are read here straight from configuration, not through the
                    // options registered above, so ListenAddress and ServicePort take effect when
                    // the server starts.
                    var settings = context.Configuration.GetSection($"{nameof(DownloaderSettings)}").Get<DownloaderSettings>();

                    var listenIps = new List<IPAddress> { IPAddress.Loopback };
                    try
                    {
                        // IP bindings
                        listenIps = DownloaderSettings.ParseListenIPs(settings.ListenAddress);
                        // An empty list would leave Kestrel with no endpoint from this setting, so
                        // it is treated as a startup failure.
                        if (listenIps.Count == 0)
                            throw new Exception($"No valid IPs resolved from ListenAddress:'{settings.ListenAddress}'");
                    }
                    catch (Exception ex)
                    {
                        // Parse and DNS lookup errors, and the empty-list case, are rethrown with
                        // the cause as inner exception, so the host stops before listening.
                        throw new Exception("Unable to start gRPC service", ex);
                    }

                    foreach (var address in listenIps)
                    {
                        services.Listen(address,
                            settings.ServicePort,
                            configure =>
                            {
                                // gRPC runs over HTTP/2 negotiated during the TLS handshake, while
                                // HTTP/1.1 stays available for plain requests such as the /auth
                                // GET mapped in Startup.
                                configure.Protocols = HttpProtocols.Http1AndHttp2;
                                // The configure callback runs once per address, so the certificate
                                // is loaded for every endpoint.
                                configure.UseHttps(Security.LoadCertificate());    // TLS/gRPC compatibility
                            });
                    }

                });

                // service startup template based
                webBuilder.UseStartup<Startup>();
            });

            // build
            return builder;
        }
    }
}
