/*
 * Registers the shared UI services: notifications and theme once per scope, and the German
 * Syncfusion localizer once for the whole app.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalrerix.Shared.Services;
using Syncfusion.Blazor;

namespace Dalrerix.Shared;

public static class UiServiceCollectionExtensions
{
    public static IServiceCollection AddDalrerixUi(this IServiceCollection services)
    {
        services.AddScoped<NotificationService>();
        services.AddScoped<ThemeService>();
        services.AddSingleton<ISyncfusionStringLocalizer, SyncfusionGermanLocalizer>();
        return services;
    }
}
