namespace LanbeLia.Domain.Messagerie;

/// <summary>Sens hiérarchique d'un échange (MSG-28), dérivé de la position d'auteur et de la fiche de destinataire.</summary>
public enum SensHierarchique
{
    /// <summary>Descendant : message d'un chef vers un subordonné (ou un ancêtre vers un descendant).</summary>
    Descendant,
    /// <summary>Montant : compte rendu d'un subordonné vers son chef (ou d'un descendant vers un ancêtre).</summary>
    Montant,
    /// <summary>Transverse : les deux interlocuteurs n'ont pas de lien hiérarchique direct (MSG-28). Mode libre (MSG-29).</summary>
    Transverse
}
