/*
 * Loads application settings from the appsettings.json file in the running assembly's folder and
 * finds paths and the version for the rest of the app. The constructor builds the configuration
 * once. After that, every read of Settings binds the "Settings" section into a new AppSettings
 * object. The static helpers need no instance: one gives the application folder, one a data folder
 * under LOCALAPPDATA named after the entry assembly's company attribute, and one a three-part
 * version string.
 */
using Microsoft.Extensions.Configuration;
using Serilog.Events;
using System;
using System.IO;
using System.Reflection;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices.ComTypes;
using PelroLor.Downloader.App.Extensions;
using PelroLor.Downloader.App.UserControls;
using Windows.Data.Json;
using Environment = System.Environment;

namespace PelroLor.Downloader.App.Services;

/// <summary> Load and store application config
/// </summary>
public class AppConfig
{
    /// <summary>
    /// Bound from the "Settings" section; each default here stays in effect when its key is absent
    /// from the JSON.
    /// </summary>
    public class AppSettings
    {
        public string LogLevel { get; set; } = "Information";
        public int MaximumLogDays { get; set; } = 30;
        public int OAuth2CallbackPort { get; set; } = 8001;
        public int OAuth2Timeout { get; set; } = 120;

        /// <summary>
        /// Turns the configured LogLevel text into a Serilog level through the ToEnum extension, so
        /// the text should match a LogEventLevel name such as "Information".
        /// </summary>
        public LogEventLevel SerilogEventLevel() => LogLevel.ToEnum<LogEventLevel>();
    }

    /// <summary>
    /// Environment variable whose value is the root of the per-user data folder.
    /// </summary>
    public  const    string           APPDATA_ENVVAR = "LOCALAPPDATA";
    private IConfigurationRoot        configuration;

    /// <summary> CTOR
    /// </summary>
    public AppConfig()
    {
        // Setup configuration
        var appDir = GetAppDirPath();
        var configBuilder = new ConfigurationBuilder()
            .SetBasePath(appDir)
            .AddJsonFile("appsettings.json");
        // AddJsonFile without the optional flag makes Build fail if appsettings.json is missing
        // from the application folder.
        configuration = configBuilder.Build();
    }

    T GetSection<T>(string key)
    {
        // Binding creates a new object on every call, so changes made to a returned AppSettings
        // are not kept.
        return configuration.GetSection(key).Get<T>();
    }

    public AppSettings Settings => GetSection<AppSettings>("Settings");
    
    /// <summary> Return the full path of the dir containing the Application
    /// </summary>
    public static string GetAppDirPath()
    {
        // The Uri round trip escapes characters in AbsolutePath, so unescaping is needed: "C:\My
        // App\a.dll" becomes "C:/My%20App/a.dll", its directory "C:\My%20App", and after
        // unescaping "C:\My App".
        return Uri.UnescapeDataString(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).AbsolutePath));
    }
    
    /// <summary> Get the directory for data storage within the %LOCALAPPDATA%
    /// folder
    /// </summary>
    public static string GetDataDirPath()
    {
        var appDataEnv = Environment.GetEnvironmentVariable(APPDATA_ENVVAR);
        var entryAssm = Assembly.GetEntryAssembly();
        // Uses the entry assembly's company attribute as the folder name, so the data folder is
        // LOCALAPPDATA\<company>.
        var company = entryAssm.GetCustomAttributes<AssemblyCompanyAttribute>().FirstOrDefault();
        return Uri.UnescapeDataString(Path.Combine(appDataEnv, company.Company));
    }

    public static string GetVersionString()
    {
        var assemblyVersionInfo = Assembly.GetExecutingAssembly().GetName().Version;
        // Format the Major.Minor.Build (ignore revision which isn't controlled yet)
        return $"{assemblyVersionInfo.Major}.{assemblyVersionInfo.Minor}.{assemblyVersionInfo.Build}";
    }
}
