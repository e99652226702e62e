using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace PelroLor.Downloader.Service.ConnectionProviders
{
    /// <summary>
    /// Simple service-locator-ish factory which returns an IConnectionProvider based on specific string identifiers.
    /// </summary>
    /// <remarks>
    /// The factory is registered as a singleton in Program.cs, see Dependency Injection in ASP .NET - https://www.c-sharpcorner.com/article/asp-net-core-2-0-new-way-of-scoped-object-with-dependency-injection-in-mid/
    /// </remarks>
    public class ProviderFactory
    {
        /// <summary>
        /// Identifier for SalesforceDataExport.
        /// </summary>
        public static string TypeSalesforce => "Salesforce";
        
        /// <summary>
        /// Identifier for HtmlIndex.
        /// </summary>
        public static string TypeHtmlIndex => "HtmlIndex";

        /// <summary>
        /// Registry of IConnectionProvider classes.
        /// Custom providers can be registered via Register.
        /// </summary>
        private static Dictionary<string, Type> providers = new Dictionary<string, Type>()
        {
            {TypeSalesforce, typeof(SalesforceDataExport)},
            {TypeHtmlIndex, typeof(HtmlIndex)}
        };

        /// <summary>
        /// Register a Type for the specified provider name.
        /// Overwrites existing providers with same name.
        /// </summary>
        /// <param name="typeName">String identifier for registry, ie "Salesforce".</param>
        /// <param name="providerType">A Type (ie the Type for SalesforceDataExport) to register.</param>
        /// <exception cref="ArgumentNullException">If required params are empty.</exception>
        /// <exception cref="ArgumentException">If providerType is not an IConnectionProvider.</exception>
        public static void Register(string typeName, Type providerType)
        {
            // The type name must be non-empty; ArgumentNullException is thrown for an empty string
            // as well as for null.
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            // Only types that implement IConnectionProvider can be registered, so GetProvider's
            // cast to that interface cannot yield null for a registered type.
            if (!typeof(IConnectionProvider).IsAssignableFrom(providerType))
            {
                throw new ArgumentException("Type '" + providerType.ToString() + "' does not implement IConnectionProvider", nameof(providerType));
            }

            providers[typeName] = providerType;
        }

        /// <summary>
        /// Logger instance, managed by DI Container.
        /// </summary>
        private readonly ILogger<ProviderFactory> logger;

        /// <summary>
        /// Application service provider, managed by DI Container.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Dependency injected constructor.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        /// <param name="serviceProvider">IServiceProvider instance.</param>
        public ProviderFactory(ILogger<ProviderFactory> logger, IServiceProvider serviceProvider)
        {
            this.logger = logger;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Obtain an IConnectionProvider instance based on the specified providerType string, which should
        /// already be registered in the provider registry (see Register).
        /// </summary>
        /// <param name="providerType">String identifier, the IConnectionProvider will handle.</param>
        /// <returns>The provider instance, or null if a provider hasn't been registered for the specified type name.</returns>
        public IConnectionProvider GetProvider(string providerType)
        {
            IConnectionProvider? provider = null;
            // An unknown name returns null instead of throwing, so callers must check the result.
            if (providers.ContainsKey(providerType))
            {
                // A type registered in the DI container is taken from it; otherwise a new instance
                // is built each call with constructor arguments resolved from the container.
                provider = ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, providers[providerType]) as IConnectionProvider;
            }

            return provider;
        }
    }
}
