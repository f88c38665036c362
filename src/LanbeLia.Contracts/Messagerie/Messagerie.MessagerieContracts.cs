namespace LanbeLia.Contracts.Messagerie;

public sealed class NouveauMessageRequest
{
    /// <summary>
    /// Destinataires is required, while Copies defaults to an empty list.
    /// </summary>
    public required IReadOnlyList<string> Destinataires { get; init; }
    public IReadOnlyList<string> Copies { get; init; } = [];
    public required string Objet { get; init; }
    public string Corps { get; init; } = string.Empty;
    /// <summary>
    /// Type, Precedence and Classification fall back to these values when the client omits them.
    /// </summary>
    public string Type { get; init; } = "Simple";
    public string Precedence { get; init; } = "Routine";
    public string Classification { get; init; } = "NonProtege";
    public DateOnly? EcheanceReponse { get; init; }
    public Guid? EnReponseA { get; init; }
    /// <summary>
    /// PiecesJointes defaults to an empty list, so a message without attachments need not set it.
    /// </summary>
    public IReadOnlyList<PieceJointeAEnvoyer> PiecesJointes { get; init; } = [];

    /// <summary>Une tâche peut accompagner un message non classifié ou confidentiel et ne
    /// devient active qu'après acceptation par le titulaire du poste destinataire.</summary>
    public TacheJointeDto? Tache { get; init; }
}

public sealed class EtatMessagerieDto
{
    public required bool EstActivee { get; init; }
    public required bool ModeConnecte { get; init; }
    public DateTime? DerniereReleve { get; init; }
    public DateTime? ProchaineReleve { get; init; }

    /// <summary>Intervalle retenu par les paramètres nationaux pour la relève manuelle.</summary>
    public TimeSpan DelaiReleveManuelle { get; init; }
    public required int NonLus { get; init; }
    public required int ATraiter { get; init; }
    public required int EnAttenteEnvoi { get; init; }
    public string? EmpreinteCompte { get; init; }
}

/// <summary>
/// Résultat d'une relève. Même sans erreur, <see cref="Avertissement"/> peut être renseigné
/// (accuses de reception non applicables) ou <see cref="Erreur"/> contenir l'echec du dépôt
/// ou de l'expédition, pour ne pas laisser croire à zero message.
/// </summary>
public sealed class ResultatReleveDto
{
    /// <summary>
    /// Every count defaults to 0, which is why Erreur is needed to tell a failure apart from an
    /// empty collection.
    /// </summary>
    public int Recus { get; init; }
    public int Envoyes { get; init; }
    public int Quarantaine { get; init; }
    public int Accuses { get; init; }
    public string? Erreur { get; init; }
    public string? Avertissement { get; init; }
}
