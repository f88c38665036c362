using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface ITachePersonnelleRepository
{
    /// <summary>
    /// Tâches des postes donnés : le poste actif et, pour la
    /// consultation, les postes de ses structures subordonnées.
    /// </summary>
    Task<IReadOnlyList<TachePersonnelle>> ListByPostesAsync(
        IReadOnlyCollection<Guid> posteIds,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Null when the task does not exist.
    /// </summary>
    Task<TachePersonnelle?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task AddAsync(TachePersonnelle tache, CancellationToken cancellationToken = default);
    Task UpdateAsync(TachePersonnelle tache, CancellationToken cancellationToken = default);
    /// <summary>
    /// False when no task had this id.
    /// </summary>
    Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
