/*
 * Two persistence contracts for access control: user accounts, which can be probed for existence,
 * listed, found by id or by login identifier, added and updated but not deleted, and custom
 * grades, which are listed, found by code and added.
 */
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface ICompteUtilisateurRepository
{
    /// <summary>Vrai s'il existe au moins un compte — sonde légère, sans chargement (états des interfaces).</summary>
    Task<bool> ExisteAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CompteUtilisateur>> ListAsync(CancellationToken cancellationToken = default);
    Task<CompteUtilisateur?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks an account up by its login identifier; a null result means no account uses that
    /// identifier.
    /// </summary>
    Task<CompteUtilisateur?> GetByIdentifiantAsync(string identifiant, CancellationToken cancellationToken = default);
    Task AddAsync(CompteUtilisateur compte, CancellationToken cancellationToken = default);
    Task UpdateAsync(CompteUtilisateur compte, CancellationToken cancellationToken = default);
}

public interface IGradeRepository
{
    Task<IReadOnlyList<GradePersonnalise>> ListerAsync(CancellationToken cancellationToken = default);
    Task<GradePersonnalise?> GetByCodeAsync(string code, CancellationToken cancellationToken = default);
    Task AjouterAsync(GradePersonnalise grade, CancellationToken cancellationToken = default);
}
