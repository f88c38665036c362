namespace LanbeLia.Domain.Messagerie;

/// <summary>Action attendue du destinataire d'un message (référence : boîte des Actions à remplir, PDF p.12).</summary>
public enum ActionAttendue
{
    /// <summary>
    /// Default value, returned by ActionPour for every type without an expected action.
    /// </summary>
    Aucune,
    Execution,
    Validation,
    /// <summary>Orientation : pas d'exécution, mais prise en compte tracée.</summary>
    PriseEnCompte
}
