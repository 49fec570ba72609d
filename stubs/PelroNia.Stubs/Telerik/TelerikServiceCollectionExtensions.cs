// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): AddTelerikBlazor().
using Microsoft.Extensions.DependencyInjection;

namespace Telerik.Blazor
{
    public static class TelerikServiceCollectionExtensions
    {
        /// <summary>The stand-in components need no services, so nothing is registered.</summary>
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;
    }
}
