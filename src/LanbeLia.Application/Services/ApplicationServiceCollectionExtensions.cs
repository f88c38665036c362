using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using LanbeLia.Application.Abstractions;

namespace LanbeLia.Application.Services;

public static class ApplicationServiceCollectionExtensions
{
    /// <summary>
    /// Services métier de la suite. La session est unique pour le poste (singleton) : les
    /// services distants, eux-mêmes singletons, la lisent. TryAdd laisse un hôte substituer
    /// ses propres options ou son horloge en les enregistrant avant cet appel.
    /// </summary>
    public static IServiceCollection AddServicesApplication(this IServiceCollection services)
    {
        services.TryAddSingleton<ISessionUtilisateur, SessionUtilisateur>();
        services.TryAddSingleton(new OptionsSecurite());
        services.TryAddSingleton(TimeProvider.System);

        services.TryAddScoped<IAuthentificationService, AuthentificationService>();
        services.TryAddScoped<ICompteUtilisateurService, CompteUtilisateurService>();
        services.TryAddScoped<IGradeService, GradeService>();
        services.TryAddScoped<ILigneActiviteService, LigneActiviteService>();
        services.TryAddScoped<INomenclatureService, NomenclatureService>();
        services.TryAddScoped<IOrganigrammeService, OrganigrammeService>();
        services.TryAddScoped<IOrganigrammeImportService, OrganigrammeImportService>();
        services.TryAddScoped<IParametresLocauxService, ParametresLocauxService>();
        services.TryAddScoped<IPosteEmploiService, PosteEmploiService>();
        services.TryAddScoped<IPropositionsOrganigrammeService, PropositionsOrganigrammeService>();
        services.TryAddScoped<IStructureOrganisationnelleService, StructureOrganisationnelleService>();
        services.TryAddScoped<ITachePersonnelleService, TachePersonnelleService>();

        return services;
    }
}
