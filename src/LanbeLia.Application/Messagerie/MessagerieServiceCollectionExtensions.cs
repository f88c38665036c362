/*
 * Registers the messaging application services in a dependency injection container, with scoped
 * lifetimes so each scope gets its own instances, plus a process-wide version and clock. Every
 * registration uses TryAdd, so services registered earlier take precedence.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Application.Messagerie;

// Version du logiciel = version de l'assemblage d'exécution.
public sealed class VersionAssemblage : IVersionApplication
{
    /// <summary>
    /// Computed once per instance; falls back to 0.0.0 when there is no entry assembly or its
    /// version is null.
    /// </summary>
    public Version Courante { get; } =
        System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
}

public static class MessagerieServiceCollectionExtensions
{
    public static IServiceCollection AddMessagerieApplication(this IServiceCollection services)
    {
        // TryAdd leaves any earlier registration of the same service untouched.
        services.TryAddScoped<ContexteMessagerie>();
        services.TryAddScoped<IActivationMessagerieService, ActivationMessagerieService>();
        services.TryAddScoped<IAnnuaireMessagerieService, AnnuaireMessagerieService>();
        services.TryAddScoped<IMessagerieService, MessagerieService>();
        services.TryAddScoped<IReleveMessagerieService, ReleveMessagerieService>();
        services.TryAddScoped<IValidationInscriptionsService, ValidationInscriptionsService>();
        services.TryAddScoped<IApresChangementMotDePasse, ApresChangementMotDePasseMessagerie>();
        services.TryAddScoped<IReferentielOrganigrammeService, ReferentielOrganigrammeService>();
        services.TryAddSingleton<IVersionApplication, VersionAssemblage>();
        // Registered as a singleton, so a host can register another TimeProvider first, such as a
        // test clock.
        services.TryAddSingleton(TimeProvider.System);

        return services;
    }
}
