/*
 * Projects local message records into the summary and detail DTOs used for display. The detail DTO
 * embeds the summary built by VersResume, so shared fields are computed in one place. Enum values
 * are passed on as their names, and labels come from RegleHierarchieMessages.
 */
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Projection lecture des messages locaux vers les DTO de la messagerie.
/// </summary>
internal static class MessagerieMapper
{
    public static MessageResumeDto VersResume(MessageLocal m) => new()
    {
        Id = m.Id,
        ConversationId = m.ConversationId,
        Dossier = m.Dossier.ToString(),
        ExpediteurId = m.ExpediteurId,
        ExpediteurNom = m.ExpediteurNom,
        ExpediteurPosteCode = m.ExpediteurPosteCode,
        DestinatairesResume = ResumeDestinataires(m.Destinataires),
        Objet = m.Objet,
        Type = m.Type.ToString(),
        TypeLibelle = RegleHierarchieMessages.Libelle(m.Type),
        Precedence = m.Precedence.ToString(),
        Sens = m.Sens.ToString(),
        SensLibelle = RegleHierarchieMessages.Libelle(m.Sens),
        Date = m.DateReception ?? m.DateCreation,
        EstLu = m.EstLu,
        EstSuivi = m.EstSuivi,
        NombrePiecesJointes = m.PiecesJointes.Count,
        ActionAttendue = m.ActionAttendue.ToString(),
        EtatAction = m.EtatAction?.ToString(),
        EtatDistribution = m.EtatDistribution.ToString(),
        EcheanceReponse = m.EcheanceReponse,
        ATacheJointe = m.TacheJointeJson is not null
    };

    public static MessageDetailDto VersDetail(MessageLocal m, string? corps) => new()
    {
        Resume = VersResume(m),
        Corps = corps,
        Classification = m.Classification.ToString(),
        Destinataires = m.Destinataires
            .OrderBy(d => d.EstCopie).ThenBy(d => d.Nom, StringComparer.CurrentCulture)
            .Select(d => new DestinataireDto
            {
                UtilisateurId = d.UtilisateurId,
                Nom = d.Nom,
                PosteCode = d.PosteCode,
                EstCopie = d.EstCopie,
                Etat = d.Etat.ToString(),
                DateAccuse = d.DateAccuse
            }).ToList(),
        PiecesJointes = m.PiecesJointes.Select(p => new PieceJointeDto
        {
            Id = p.Id,
            Nom = p.Nom,
            Taille = p.Taille
        }).ToList(),
        ReponseAMessageId = m.ReponseAMessageId,
        MotifQuarantaine = m.MotifQuarantaine,
        SignatureVerifiee = m.Dossier is not DossierMessage.Quarantaine,
        Tache = ChargeMessage.LireTache(m.TacheJointeJson)
    };

    /// <summary>
    /// Lists only direct recipients. Example: direct recipients A, B and C give "A, B et 1
    /// autre(s)", two give "A, B", and none gives an empty string.
    /// </summary>
    private static string ResumeDestinataires(IReadOnlyCollection<DestinataireMessageLocal> destinataires)
    {
        var noms = destinataires.Where(d => !d.EstCopie).Select(d => d.Nom).ToList();
        if (noms.Count == 0) return string.Empty;
        if (noms.Count > 2) return $"{noms[0]}, {noms[1]} et {noms.Count - 2} autre(s)";
        return string.Join(", ", noms);
    }
}
