namespace LanbeLia.Contracts.Messagerie;

// ── Messagerie interne ─────────────────────────────────────────────────────

/// <summary>
/// Une entrée du carnet d'adresses. Le destinataire se désigne par le poste qu'il
/// occupe, jamais par un nom saisi à la main : le nom et le grade sont affichés
/// pour la lisibilité, mais c'est le poste qui achemine le pli, afin qu'une mutation de
/// titulaire ne coupe aucun courrier.
/// </summary>
public sealed class CorrespondantDto
{
    public required string UtilisateurId { get; init; }
    public required string NomAffiche { get; init; }

    /// <summary>Grade de l'intéressé, affiché avant son nom.</summary>
    public string? Grade { get; init; }

    /// <summary>
    /// PosteId routes the message, as the class summary states. UtilisateurId and NomAffiche follow
    /// whoever currently holds the post.
    /// </summary>
    public required Guid PosteId { get; init; }
    public required string PosteCode { get; init; }
    public required string PosteIntitule { get; init; }
    public required string StructureSigle { get; init; }

    /// <summary>
    /// Vrai quand le poste peut recevoir le pli. Le client affiche les postes qui ne le
    /// peuvent pas désactivés plutôt que de les masquer : l'expéditeur comprend pourquoi
    /// un poste ne peut recevoir son pli au lieu d'échouer à l'envoi.
    /// </summary>
    public required bool PeutRecevoir { get; init; }

    /// <summary>
    /// Vrai quand la clé du poste est en conflit. L'expéditeur le voit avant l'envoi.
    /// </summary>
    public required bool CleEnConflit { get; init; }

    /// <summary>
    /// Relation hiérarchique de ce poste vue du mien : « Subordonné », « Supérieur » ou « Transverse ».
    /// </summary>
    public required string Sens { get; init; }

    /// <summary>
    /// A null, empty or whitespace Grade drops both the grade and its trailing space, which gives
    /// for example "Nom — Intitulé (SIG)" rather than " Nom — Intitulé (SIG)".
    /// </summary>
    public string Libelle => !string.IsNullOrWhiteSpace(Grade)
        ? $"{Grade} {NomAffiche} — {PosteIntitule} ({StructureSigle})"
        : $"{NomAffiche} — {PosteIntitule} ({StructureSigle})";
}

/// <summary>
/// A group holds full CorrespondantDto entries, so PeutRecevoir and CleEnConflit stay visible for
/// each member.
/// </summary>
public sealed class GroupeDestinatairesDto
{
    public required string Libelle { get; init; }
    public required IReadOnlyList<CorrespondantDto> Membres { get; init; }
}
