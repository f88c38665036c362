/*
 * Requests an account change tied to a job post and an administration level; name and grade
 * default to empty.
 */
namespace LanbeLia.Contracts.Comptes;

public sealed record ModifierCompteRequest
{
    public required Guid PosteEmploiId { get; init; }

    public required string NiveauAdministration { get; init; }

    public string NomAffiche { get; init; } = string.Empty;

    public string Grade { get; init; } = string.Empty;

    /// <summary>
    /// Omitted accreditations default to the single entry "Planification".
    /// </summary>
    public IReadOnlyList<string> Accreditations { get; init; } = new[] { "Planification" };
}
