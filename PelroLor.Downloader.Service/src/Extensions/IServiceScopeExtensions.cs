/*
 * Resolves a required service of type T from a scope's provider, throwing when it is not
 * registered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PelroLor.Downloader.Service.Extensions
{

	public static class IServiceScopeExtensions
	{
		public static T Get<T>(this IServiceScope scope)
		{
			return scope.ServiceProvider.GetRequiredService<T>();
		}
	}
}
