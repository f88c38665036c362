using LanbeLia.Contracts.Comptes;

namespace LanbeLia.Application.Services;

/// <summary>
/// Gestion du grade : un code libre, jamais lié à un rang.
/// </summary>
public interface IGradeService
{
    /// <summary>
    /// Lists the known grades, whether from the nomenclature or custom.
    /// </summary>
    Task<IReadOnlyList<GradeDto>> ListerAsync(CancellationToken cancellationToken = default);

    /// <summary>Ajoute un grade qui n'appartient pas à la nomenclature.</summary>
    Task<GradeDto> AjouterPersonnaliseAsync(
        string code,
        string? libelle,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Résout un texte saisi en code présent dans la liste : un code exact ou un libellé connu.
    /// Refuse un grade absent ou vide.
    /// </summary>
    Task<string> NormaliserOuRejeterAsync(
        string? grade,
        CancellationToken cancellationToken = default);
}
