namespace LanbeLia.Domain.Messagerie;

/// <summary>État du traitement de l'action attendue d'une copie (MSG-14).</summary>
public enum EtatAction
{
    /// <summary>
    /// Default state of a copy before the recipient acts.
    /// </summary>
    AFaire,
    Acceptee,
    PrecisionDemandee,
    /// <summary>Refus assorti d'un motif obligatoire.</summary>
    Refusee,
    /// <summary>Exécution déclarée par le destinataire.</summary>
    Executee,
    Validee,
    Rejetee
}
