/*
 * Manages personal tasks and their steps. It covers filtered listing, creation, update, status
 * change, adding, ticking and removing steps, deletion and an overdue count. Step operations
 * return the parent task DTO rather than the step.
 */
using LanbeLia.Contracts.Taches;

namespace LanbeLia.Application.Services;

public interface ITachePersonnelleService
{
    Task<IReadOnlyList<TachePersonnelleDto>> ListVisiblesAsync(
        FiltreTachesRequest filtre,
        CancellationToken cancellationToken = default);

    Task<TachePersonnelleDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<TachePersonnelleDto> CreateAsync(
        CreateTacheRequest request,
        CancellationToken cancellationToken = default);

    Task<TachePersonnelleDto> UpdateAsync(
        Guid id,
        UpdateTacheRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The status is passed as a free string, not as an enum.
    /// </summary>
    Task<TachePersonnelleDto> ChangerStatutAsync(
        Guid id,
        string statut,
        CancellationToken cancellationToken = default);

    Task<TachePersonnelleDto> AjouterEtapeAsync(
        Guid tacheId,
        string libelle,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A step is addressed by its task id plus its own id.
    /// </summary>
    Task<TachePersonnelleDto> MarquerEtapeAsync(
        Guid tacheId,
        Guid etapeId,
        bool estFaite,
        CancellationToken cancellationToken = default);

    Task<TachePersonnelleDto> SupprimerEtapeAsync(
        Guid tacheId,
        Guid etapeId,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no filter, unlike ListVisiblesAsync, and returns only a count.
    /// </summary>
    Task<int> CompterEnRetardAsync(CancellationToken cancellationToken = default);
}
