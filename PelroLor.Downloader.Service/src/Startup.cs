/*
 * Registers the service's dependencies, authentication and HTTP pipeline for the host that Program
 * builds. ConfigureServices initialises the download database, stores data protection keys on
 * disk, adds per-request scoped services and process-wide singletons, runs DownloadManager and
 * AutoUpdateService as background services, and enables gRPC with unlimited message sizes.
 * Security combines Windows Negotiate sign-in with JWT bearer tokens, and Configure places
 * routing, authentication and authorization ahead of the endpoints so each endpoint's policies
 * apply. One AuthenticationValidator, created with the Startup instance, both issues tokens at
 * /auth and validates the bearer tokens presented to the gRPC services.
 */
using PelroLor.Downloader.Service.Authentication;
using PelroLor.Downloader.Service.Authorization;
using PelroLor.Downloader.Service.ConnectionProviders;
using PelroLor.Downloader.Service.ConnectionServices;
using PelroLor.Downloader.Service.Helpers;
using PelroLor.Downloader.Service.Protos;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace PelroLor.Downloader.Service
{
    public class Startup
    {
        /// <summary>
        /// Shared by the JWT bearer handler and the /auth endpoint, so tokens are issued and
        /// checked by the same object.
        /// </summary>
        private readonly AuthenticationValidator authenticationValidator;

        public Startup()
        {
            authenticationValidator = new AuthenticationValidator();
        }

        #region Services

        /// <summary>
        /// Runs before Configure; being virtual, like the database and security helpers, it lets a
        /// derived class replace registrations.
        /// </summary>
        public virtual void ConfigureServices(IServiceCollection services)
        {
            // databases

            ConfigureDatabase(services, "PelroLor.Downloader");

            // app services (DI)

            // credential secrets are encrypted with keys kept beside the service
            services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "DataProtectionKeys")));
            // Scoped, so each request gets its own credential store.
            services.AddScoped<ICredentialStore, DbCredentialStore>();

            services.AddScoped<IMessageMapper, RpcMessageMapper>();
            services.AddScoped<IMailService, MailService>();
            services.AddScoped<INotificationService, NotificationService>();

            // Singletons, so every request scope and background service resolves the same instance
            // for each message type.
            services.AddSingleton<UpdateSubscriptionService<ServiceDefinitions.Connection>>();
            services.AddSingleton<UpdateSubscriptionService<ServiceDefinitions.DownloadOp>>();
            services.AddSingleton<UpdateSubscriptionService<ServiceDefinitions.Notification>>();

            services.AddSingleton<LicenseService>();

            // note: must AddSingleton(xxx) -> AddHostedService(s => s.GetService<xxx>()), 
            //       not AddHostedService(xxx)
            services.AddSingleton<DownloadManager>();
            // AddHostedService<DownloadManager>() alone would build a second instance; resolving
            // the singleton here makes the running background service the same object that other
            // services receive.
            services.AddHostedService(s => s.GetService<DownloadManager>());

            // note: Scoped - handles multiple connection sessions concurrently (one per user)
            services.AddScoped<ProviderFactory>();
            services.AddScoped<ConnectionManager>();
            services.AddSingleton<AutoUpdateService>();
            // Same pattern as DownloadManager, so the background updater and the injected
            // AutoUpdateService are one instance.
            services.AddHostedService(s => s.GetService<AutoUpdateService>());

            // grpc

            services.AddGrpc(opt =>
            {
                // Lifts the default 4 MB receive limit and sets sending to the same ceiling,
                // allowing messages up to about 2 GB.
                opt.MaxReceiveMessageSize = int.MaxValue;
                opt.MaxSendMessageSize = int.MaxValue;
            });

            // security

            ConfigureAuthentication(services);
            ConfigureAuthorization(services);
        }

        #endregion

        #region Middleware

        public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // C# dev (vs publish)
            if (env.IsDevelopment())
            {
                // Detailed exception pages appear only when the environment is Development.
                app.UseDeveloperExceptionPage();
            }

            // grpc

            app.UseRouting();

            // security

            app.UseAuthentication();
            // Authentication and authorization sit between UseRouting and UseEndpoints, so the
            // selected endpoint's RequireAuthorization policies are known and enforced before it
            // runs.
            app.UseAuthorization();

            // endpoints

            app.UseEndpoints(endpoints =>
            {
                // channels

                var protectedChannels = new[] { "gRPC", "SystemConnect" };
                // Passing several policy names requires every one to pass: a gRPC call needs a
                // valid bearer token plus the SystemConnect requirement, and /auth needs a Windows
                // sign-in plus the same requirement.
                var basicScheme = new[] { "Login", "SystemConnect" };
                endpoints.MapGrpcService<ConnectionChannelService>().RequireAuthorization(protectedChannels);
                endpoints.MapGrpcService<UpdateChannelService>().RequireAuthorization(protectedChannels);
                endpoints.MapGrpcService<SystemChannelService>().RequireAuthorization(protectedChannels);

                // authentication (match JwtValidator AuthEndpoint.Path, custom not .auth)

                endpoints.MapGet("/auth", async context =>
                {
                    // Reached only after both Login and SystemConnect succeed; producing and
                    // writing the token is left to the validator.
                    await authenticationValidator.IssueToken(context);
                }).RequireAuthorization(basicScheme);
            });
        }

        #endregion

        #region Configure Database

        /// <summary>
        /// Database startup and services.
        /// </summary>
        /// <param name="services"></param>
        protected virtual void ConfigureDatabase(IServiceCollection services, string dbName)
        {
            // initialise database
            Data.Data.DownloadRepository.Initialize(dbName);

            // services / DI
            services.AddScoped<IDataService, DataService>();
        }
        #endregion

        #region Configure Security

        /// <summary>
        /// Bearer is the default scheme, used when a policy names none; Negotiate must be named, as
        /// the Login policy does.
        /// </summary>
        protected virtual void ConfigureAuthentication(IServiceCollection services)
        {
            // authentication authorization

            // workstation to service client authentication 
            services.AddAuthentication("Bearer")
            .AddNegotiate() // workstation 'Login'

            // JWT token 'gRPC'
            .AddJwtBearer(o =>
            {
                // Validation parameters come from the same validator that issues tokens at /auth.
                o.TokenValidationParameters = authenticationValidator.GetValidationParameters();
                // The custom validator replaces the default handler, so every token goes through
                // its checks.
                o.SecurityTokenValidators.Clear();
                o.SecurityTokenValidators.Add(authenticationValidator);
                // Without this flag, recent JwtBearer versions use TokenHandlers and ignore the
                // SecurityTokenValidators list.
                o.UseSecurityTokenValidators = true;
            });
        }

        protected virtual void ConfigureAuthorization(IServiceCollection services)
        {
            // A requirement passes only when a registered handler marks it succeeded, so
            // SystemAccessRequirement policies fail unless a handler such as this one succeeds
            // them; being scoped, it is created per request.
            services.AddScoped<IAuthorizationHandler, SystemAccessHandler>();

            services.AddAuthorization(o =>
            {
                // Windows
                o.AddPolicy("Login", policy =>
                {
                    // Matches the default scheme name registered by AddNegotiate.
                    policy.AuthenticationSchemes.Add("Negotiate");
                    policy.RequireAuthenticatedUser();
                });

                // gRPC (jWT token)
                o.AddPolicy("gRPC", policy =>
                {
                    // Matches the default scheme name of AddJwtBearer and the default scheme set
                    // in ConfigureAuthentication.
                    policy.AuthenticationSchemes.Add("Bearer");
                    policy.RequireAuthenticatedUser();
                });

                // Windows / System.ServiceModel.ChannelFactory
                o.AddPolicy("SystemConnect", policy =>
                {
                    // This policy names no scheme; combined with gRPC or Login on an endpoint, the
                    // requirement is checked against the user authenticated by that policy's
                    // scheme.
                    policy.Requirements.Add(new SystemAccessRequirement(Data.Models.SystemAccess.SysKeys.Application));
                });

                // SystemSettings
                o.AddPolicy("SystemSettings", policy =>
                {
                    // Same requirement type as SystemConnect, with the Configure key instead of
                    // Application.
                    policy.Requirements.Add(new SystemAccessRequirement(Data.Models.SystemAccess.SysKeys.Configure));
                });



            });
        }
        #endregion
    }
}
