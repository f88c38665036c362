using Microsoft.Extensions.DependencyInjection;
using LanbeLia.Application.Messagerie;

namespace LanbeLia.Cloud;

/// <summary>
/// Raccordement du relais Firebase au conteneur d'injection : connexion, identité,
/// transport des messages, annuaire, référentiel et propositions d'organigramme.
/// </summary>
public static class CloudServiceCollectionExtensions
{
    // 60 s laissent assez de marge à un envoi sur un réseau lent, tout en coupant court
    // à un lien mort.
    private static readonly TimeSpan DelaiReseau = TimeSpan.FromSeconds(60);

    /// <summary>Enregistre le relais Firebase en service de premier rang.</summary>
    public static IServiceCollection AddRelaisFirebase(this IServiceCollection services, FirebaseOptions options, string dossierSessions)
    {
        // Options are validated before anything is registered, so bad settings fail at startup,
        // not on the first request.
        options.Valider();
        services.AddSingleton(options);
        // ConnexionFirebase and ClientFirestore each get their own HttpClient. Both use the same
        // 60-second timeout.
        services.AddSingleton(sp => new ConnexionFirebase(
            options,
            new HttpClient { Timeout = DelaiReseau },
            sp.GetRequiredService<Application.Abstractions.ISessionUtilisateur>(),
            sp.GetRequiredService<Application.Messagerie.Crypto.IProtectionLocale>(),
            sp.GetRequiredService<TimeProvider>(),
            dossierSessions));
        // Both interfaces resolve to the one ConnexionFirebase singleton, so they share one token
        // and one session.
        services.AddSingleton<IConnexionDistante>(sp => sp.GetRequiredService<ConnexionFirebase>());
        services.AddSingleton<IIdentiteMessagerie>(sp => sp.GetRequiredService<ConnexionFirebase>());
        services.AddSingleton<IConnexionEnLigne>(sp => new ConnexionEnLigneFirebase(
            sp.GetRequiredService<ConnexionFirebase>(),
            sp.GetRequiredService<Application.Messagerie.Crypto.ICoffreCles>()));
        services.AddSingleton(sp =>
        {
            // ClientFirestore is not registered itself. It exists only inside RelaisFirestore.
            var client = new ClientFirestore(options, new HttpClient { Timeout = DelaiReseau }, sp.GetRequiredService<ConnexionFirebase>());
            return new RelaisFirestore(client);
        });
        // All five interfaces forward to the single RelaisFirestore instance.
        services.AddSingleton<ITransportMessagerie>(sp => sp.GetRequiredService<RelaisFirestore>());
        services.AddSingleton<IAnnuaireDistant>(sp => sp.GetRequiredService<RelaisFirestore>());
        services.AddSingleton<IAdministrationAnnuaireDistant>(sp => sp.GetRequiredService<RelaisFirestore>());
        services.AddSingleton<IReferentielDistant>(sp => sp.GetRequiredService<RelaisFirestore>());
        services.AddSingleton<Application.Services.IPropositionsOrganigrammeDistant>(sp => sp.GetRequiredService<RelaisFirestore>());
        return services;
    }
}
