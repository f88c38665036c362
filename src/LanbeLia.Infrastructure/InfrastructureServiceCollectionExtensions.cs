using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Infrastructure.Data;
using LanbeLia.Infrastructure.Messagerie;
using LanbeLia.Infrastructure.Persistence;

namespace LanbeLia.Infrastructure;

public static class InfrastructureServiceCollectionExtensions
{
    /// <summary>Nom du fichier de la base de messagerie, à côté de la base de planification.</summary>
    public const string FichierMessagerie = "messagerie.db";

    /// <summary>
    /// Enregistre les deux bases SQLite du poste, leurs dépôts, le fichier de l'organigramme et
    /// le stockage des pièces jointes, tous dans <paramref name="dossier"/> (par défaut le dossier
    /// de <see cref="LocalDatabasePath"/>).
    /// </summary>
    public static IServiceCollection AddPersistanceLocale(this IServiceCollection services, string? dossier = null)
    {
        dossier ??= LocalDatabasePath.GetDefaultDirectory();
        services.AddDbContext<PlanificationDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(dossier, LocalDatabasePath.DatabaseFileName)}"));
        services.AddDbContext<MessagerieDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(dossier, FichierMessagerie)}"));

        services.TryAddScoped<ICompteUtilisateurRepository, SqliteCompteUtilisateurRepository>();
        services.TryAddScoped<IGradeRepository, SqliteGradeRepository>();
        services.TryAddScoped<ILigneActiviteRepository, SqliteLigneActiviteRepository>();
        services.TryAddScoped<INomenclatureRepository, SqliteNomenclatureRepository>();
        services.TryAddScoped<IOrganigrammeRepository, SqliteOrganigrammeRepository>();
        services.TryAddScoped<IParametresLocauxRepository, SqliteParametresLocauxRepository>();
        services.TryAddScoped<IPosteEmploiRepository, SqlitePosteEmploiRepository>();
        services.TryAddScoped<IStructureOrganisationnelleRepository, SqliteStructureOrganisationnelleRepository>();
        services.TryAddScoped<ITachePersonnelleRepository, SqliteTachePersonnelleRepository>();
        services.TryAddScoped<IMessagerieRepository, SqliteMessagerieRepository>();

        services.TryAddSingleton<IOrganigrammeFichierStore>(new OrganigrammeFichierJsonStore(dossier));
        services.TryAddSingleton<IStockagePiecesJointes>(new StockagePiecesJointesFichiers(Path.Combine(dossier, "pieces-jointes")));
        return services;
    }

    /// <summary>
    /// Enregistre le relais par dossier partagé (<paramref name="racine"/>) pour les cinq services
    /// distants ; appelé après l'enregistrement du relais Firebase, il en prend la place, l'identité
    /// restant celle de la connexion Firebase.
    /// </summary>
    public static IServiceCollection AddRelaisDossierPartage(this IServiceCollection services, string racine)
    {
        services.AddSingleton(sp => new RelaisDossierPartage(racine, sp.GetRequiredService<TimeProvider>()));
        services.AddSingleton<ITransportMessagerie>(sp => sp.GetRequiredService<RelaisDossierPartage>());
        services.AddSingleton<IAnnuaireDistant>(sp => sp.GetRequiredService<RelaisDossierPartage>());
        services.AddSingleton<IAdministrationAnnuaireDistant>(sp => sp.GetRequiredService<RelaisDossierPartage>());
        services.AddSingleton<IReferentielDistant>(sp => sp.GetRequiredService<RelaisDossierPartage>());
        services.AddSingleton<IPropositionsOrganigrammeDistant>(sp => sp.GetRequiredService<RelaisDossierPartage>());
        return services;
    }

    /// <summary>
    /// Crée ou met à jour les deux bases locales (migrations EF) ; appelé au démarrage, avant
    /// toute lecture.
    /// </summary>
    public static async Task MigrerBasesLocalesAsync(this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        await using var scope = services.CreateAsyncScope();
        await scope.ServiceProvider.GetRequiredService<PlanificationDbContext>().Database.MigrateAsync(cancellationToken);
        await scope.ServiceProvider.GetRequiredService<MessagerieDbContext>().Database.MigrateAsync(cancellationToken);
    }
}
