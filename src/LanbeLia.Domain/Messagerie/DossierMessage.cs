namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Dossier de messages d'un utilisateur (MSG-12).
/// </summary>
public enum DossierMessage
{
    /// <summary>
    /// Default value for a message with no folder assigned.
    /// </summary>
    Reception,
    /// <summary>Tout ce qui a quitté la boîte — vue nominative propre au compte.</summary>
    Envoyes,
    /// <summary>Messages en cours d'envoi (MSG-17).</summary>
    BoiteEnvoi,
    Brouillons,
    Archives,
    Quarantaine
}
