using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Publication et consommation de l'organigramme via le service de messageries. Le paquet
/// respecte le format .COG — c'est le même que celui proposé manuellement aux pairs — et
/// n'apparaît jamais dans la boîte de réception : il est échangé par l'infrastructure sous
/// un type dédié, jamais exposé à l'utilisateur comme un message ordinaire.
/// </summary>
public interface IReferentielOrganigrammeService
{
    /// <summary>Diffuse la copie active avec un numéro de version supérieur à tout ce qui circule.</summary>
    Task<long> PublierAsync(CancellationToken cancellationToken = default);

    /// <summary>Vérifie l'exigence de version, récupère le paquet le plus récent et l'applique.</summary>
    Task<RapportImportDto> SynchroniserAsync(CancellationToken cancellationToken = default);

    /// <summary>Version minimale exigée par l'organisation.</summary>
    Task<System.Version> VersionMinimaleAsync(CancellationToken cancellationToken = default);
}
