/*
 * Registers the update watcher as a singleton and starts that same instance as a hosted background
 * service.
 */
using Microsoft.Extensions.DependencyInjection;

namespace LanbeLia.Desktop.Modules.MiseAJour;

public static class MiseAJourServiceCollectionExtensions
{
    /// <summary>Inscrit la surveillance des mises à jour automatiques.</summary>
    public static IServiceCollection AddMisesAJourAutomatiques(this IServiceCollection services)
    {
        services.AddSingleton<MiseAJourAutomatique>();
        // Resolving the singleton keeps a single instance, so code injecting MiseAJourAutomatique
        // sees the running service's VersionPrete and MiseAJourPrete.
        services.AddHostedService(sp => sp.GetRequiredService<MiseAJourAutomatique>());
        return services;
    }
}
