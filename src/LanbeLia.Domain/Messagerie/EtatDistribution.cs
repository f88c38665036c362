namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Cycle de distribution d'un message (MSG-21) : du brouillon à la lecture, avec l'attente d'envoi et
/// l'échec de distribution.
/// </summary>
public enum EtatDistribution
{
    /// <summary>
    /// Default state: a message starts as a draft.
    /// </summary>
    Brouillon,
    EnAttenteEnvoi,
    Envoye,
    Recu,
    Lu,
    NonDistribue
}
