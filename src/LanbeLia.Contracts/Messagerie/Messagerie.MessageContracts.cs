namespace LanbeLia.Contracts.Messagerie;

public sealed class PieceJointeDto
{
    public required Guid Id { get; init; }
    public required string Nom { get; init; }
    /// <summary>
    /// Taille is a long, so sizes beyond the int range fit.
    /// </summary>
    public required long Taille { get; init; }
}

public sealed class DestinataireDto
{
    public required string UtilisateurId { get; init; }
    public required string Nom { get; init; }
    public required string PosteCode { get; init; }
    public required bool EstCopie { get; init; }
    public required string Etat { get; init; }
    /// <summary>
    /// DateAccuse is null when no acknowledgement date is recorded for this recipient.
    /// </summary>
    public DateTime? DateAccuse { get; init; }
}

public sealed class MessageResumeDto
{
    public required Guid Id { get; init; }
    /// <summary>
    /// ConversationId is a string, while Id is a Guid.
    /// </summary>
    public required string ConversationId { get; init; }

    /// <summary>
    /// Boîte dont ce message relève vu d'ici — "Reception" ou "Envoyes". Le serveur le
    /// renseigne pour chaque résumé ; le client ne le déduit pas de l'adresse de
    /// l'expéditeur.
    /// </summary>
    public required string Dossier { get; init; }

    public required string ExpediteurId { get; init; }
    public required string ExpediteurNom { get; init; }
    public required string ExpediteurPosteCode { get; init; }

    /// <summary>
    /// Résumé textuel des destinataires tels que l'expéditeur les a saisis, servant à
    /// l'affichage de la colonne « Destinataire » dans les listes de réception, de
    /// suivi et d'archive.
    /// </summary>
    public required string DestinatairesResume { get; init; }

    public required string Objet { get; init; }
    public required string Type { get; init; }
    public required string TypeLibelle { get; init; }
    public required string Precedence { get; init; }
    public required string Sens { get; init; }
    public required string SensLibelle { get; init; }
    public required DateTime Date { get; init; }
    public required bool EstLu { get; init; }
    public required bool EstSuivi { get; init; }
    /// <summary>
    /// The count lets lists show attachments without the PiecesJointes list, which only
    /// MessageDetailDto carries.
    /// </summary>
    public required int NombrePiecesJointes { get; init; }
    public required string ActionAttendue { get; init; }
    /// <summary>
    /// EtatAction is nullable, while ActionAttendue is required.
    /// </summary>
    public string? EtatAction { get; init; }
    public required string EtatDistribution { get; init; }
    public DateOnly? EcheanceReponse { get; init; }
    /// <summary>
    /// Only this flag reaches the lists. The task itself is carried by MessageDetailDto.Tache.
    /// </summary>
    public required bool ATacheJointe { get; init; }
}

public sealed class MessageDetailDto
{
    /// <summary>
    /// The detail wraps the summary instead of repeating its fields.
    /// </summary>
    public required MessageResumeDto Resume { get; init; }
    public required string Corps { get; init; }
    public required string Classification { get; init; }
    public required IReadOnlyList<DestinataireDto> Destinataires { get; init; }
    public required IReadOnlyList<PieceJointeDto> PiecesJointes { get; init; }
    /// <summary>
    /// This is a string, while NouveauMessageRequest.EnReponseA is a Guid?.
    /// </summary>
    public string? ReponseAMessageId { get; init; }
    public string? MotifQuarantaine { get; init; }
    public required bool SignatureVerifiee { get; init; }
    public TacheJointeDto? Tache { get; init; }
}

/// <summary>
/// Tâche jointe à un message — non classifié ou confidentiel. Le titulaire du poste
/// destinataire l'accepte en un seul geste, qui l'inscrit à son suivi hebdomadaire
/// comme tâche non planifiée rattachée au message d'origine.
/// </summary>
public sealed class TacheJointeDto
{
    public required Guid TacheOrigineId { get; init; }
    public required string Titre { get; init; }
    /// <summary>
    /// Description defaults to empty rather than null when the caller omits it.
    /// </summary>
    public string Description { get; init; } = string.Empty;
    public required string Priorite { get; init; }
    public DateOnly? DateEcheance { get; init; }
    /// <summary>
    /// Etapes defaults to an empty list when omitted.
    /// </summary>
    public IReadOnlyList<string> Etapes { get; init; } = [];
}
