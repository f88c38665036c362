namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Copie locale d'un message pour un compte (table Messages) : en-tête en clair pour les listes et
/// la recherche, corps protégé, charge chiffrée en attente d'envoi, destinataires et pièces jointes.
/// </summary>
public sealed class MessageLocal
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Compte local propriétaire de la copie ; aucune clé étrangère ne le relie aux comptes.</summary>
    public Guid CompteId { get; set; }

    /// <summary>Identifiant de transport, unique par compte (128 caractères au plus).</summary>
    public string MessageId { get; set; } = string.Empty;

    public string ConversationId { get; set; } = string.Empty;
    public DossierMessage Dossier { get; set; }
    public string ExpediteurId { get; set; } = string.Empty;
    public string ExpediteurNom { get; set; } = string.Empty;
    public string ExpediteurPosteCode { get; set; } = string.Empty;
    public string Objet { get; set; } = string.Empty;

    /// <summary>
    /// Corps protégé par la clé d'archive du poste ; vide quand aucun corps n'a été conservé
    /// (message en quarantaine).
    /// </summary>
    public byte[] CorpsProtege { get; set; } = [];

    public TypeMessage Type { get; set; }
    public Precedence Precedence { get; set; }
    public Classification Classification { get; set; }

    /// <summary>
    /// Sens hiérarchique de l'échange ; transverse (mode libre) tant qu'aucun sens n'a été établi,
    /// par exemple pour un message en quarantaine.
    /// </summary>
    public SensHierarchique Sens { get; set; } = SensHierarchique.Transverse;

    public ActionAttendue ActionAttendue { get; set; }

    /// <summary>Nul quand le message n'attend aucune action de ce compte.</summary>
    public EtatAction? EtatAction { get; set; }

    public DateOnly? EcheanceReponse { get; set; }
    public string? ReponseAMessageId { get; set; }

    /// <summary>Date de création, en UTC.</summary>
    public DateTime DateCreation { get; set; }

    /// <summary>Date de relève, en UTC ; nulle pour un message émis depuis ce poste.</summary>
    public DateTime? DateReception { get; set; }

    public bool EstLu { get; set; }
    public bool EstSuivi { get; set; }
    public EtatDistribution EtatDistribution { get; set; }

    /// <summary>
    /// Charge chiffrée prête au dépôt, protégée par la clé d'archive ; renseignée seulement tant
    /// que le message attend dans la boîte d'envoi.
    /// </summary>
    public byte[]? EnvoiEnAttenteProtege { get; set; }

    /// <summary>Tâche jointe sérialisée en JSON, sans limite de longueur.</summary>
    public string? TacheJointeJson { get; set; }

    /// <summary>Motif de la mise en quarantaine (512 caractères au plus).</summary>
    public string? MotifQuarantaine { get; set; }

    public List<DestinataireMessageLocal> Destinataires { get; set; } = new();
    public List<PieceJointeLocale> PiecesJointes { get; set; } = new();
}
