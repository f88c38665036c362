using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Abstractions;

/// <summary>
/// Application transactionnelle d'un plan d'importation (UC-04, UC-05) :
/// mise à jour des nœuds par clé d'import stable, insertion des nouveaux
/// nœuds, et référencement des attributions par les postes — le tout en une
/// transaction, ou rien (CA-33).
/// </summary>
public interface IOrganigrammeRepository
{
    /// <summary>
    /// Either the whole plan is applied or nothing is.
    /// </summary>
    Task AppliquerAsync(PlanImport plan, CancellationToken cancellationToken = default);
}
