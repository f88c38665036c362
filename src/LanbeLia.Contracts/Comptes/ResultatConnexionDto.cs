/*
 * Reports a login attempt with a required success flag and message, plus optional account details
 * that default to empty strings or an empty list.
 */
namespace LanbeLia.Contracts.Comptes;

public sealed record ResultatConnexionDto
{
    public required bool Succes { get; init; }

    public required string Message { get; init; }

    public bool DoitChangerMotDePasse { get; init; }

    public string Identifiant { get; init; } = string.Empty;

    public string PosteCode { get; init; } = string.Empty;

    public string PosteIntitule { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to "Aucun" rather than empty.
    /// </summary>
    public string NiveauAdministration { get; init; } = "Aucun";

    public string NomAffiche { get; init; } = string.Empty;

    public IReadOnlyList<string> Accreditations { get; init; } = Array.Empty<string>();
}
