namespace LanbeLia.Contracts.Comptes;

/// <summary>
/// Commande de création d'un compte de démonstration. Le nom et le grade
/// sont optionnels côté API.
/// </summary>
public sealed record CreerCompteRequest
{
    public required string Identifiant { get; init; }

    public required string MotDePasse { get; init; }

    public required Guid PosteEmploiId { get; init; }

    public string NomAffiche { get; init; } = string.Empty;

    public string Grade { get; init; } = string.Empty;

    /// <summary>
    /// Unless set, the account's administration level is "Aucun" and its only accreditation is
    /// "Planification".
    /// </summary>
    public string NiveauAdministration { get; init; } = "Aucun";

    public IReadOnlyList<string> Accreditations { get; init; } = ["Planification"];
}
