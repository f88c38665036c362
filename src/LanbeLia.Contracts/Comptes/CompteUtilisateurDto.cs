namespace LanbeLia.Contracts.Comptes;

// ── Gestion des comptes ───────────────────────────────────────────────────

/// <summary>Vue d'un compte pour la console de gestion — jamais de mot de passe.</summary>
public sealed class CompteUtilisateurDto
{
    public required Guid Id { get; init; }
    public required string Identifiant { get; init; }
    public required string NomAffiche { get; init; }

    /// <summary>Grade de l'intéressé.</summary>
    public required string Grade { get; init; }
    public required Guid PosteEmploiId { get; init; }
    public required string PosteCode { get; init; }
    public required string PosteIntitule { get; init; }
    /// <summary>
    /// NiveauAdministration is what the account itself holds. Authority derived from the post is
    /// reported separately in EstAdministrateurParPoste.
    /// </summary>
    public required string NiveauAdministration { get; init; }

    /// <summary>
    /// Vrai quand le titulaire garde une autorité applicative déduite de son poste,
    /// même si son compte n'a pas ce niveau dans NiveauAdministration.
    /// </summary>
    public bool EstAdministrateurParPoste { get; init; }

    /// <summary>
    /// NiveauEffectif defaults to "Aucun" when not set, and it can differ from
    /// NiveauAdministration.
    /// </summary>
    public string NiveauEffectif { get; init; } = "Aucun";

    /// <summary>
    /// Attestations applicatives actuellement valides.
    /// Une administration hiérarchique n'implique pas automatiquement ces capacités.
    /// </summary>
    public IReadOnlyList<string> Accreditations { get; init; } = [];
    public required bool EstActif { get; init; }
    public required bool EstVerrouille { get; init; }
    /// <summary>
    /// VerrouilleJusqua is nullable, so EstVerrouille can be true without an end date.
    /// </summary>
    public DateTime? VerrouilleJusqua { get; init; }
    public required bool DoitChangerMotDePasse { get; init; }
    public required DateTime DateCreation { get; init; }
    public DateTime? DerniereConnexion { get; init; }
}
