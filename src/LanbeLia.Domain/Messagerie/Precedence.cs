namespace LanbeLia.Domain.Messagerie;

/// <summary>Niveau de priorité d’acheminement des messages, distinct du niveau de hiérarchie.</summary>
public enum Precedence
{
    /// <summary>
    /// Declared from lowest to highest precedence.
    /// </summary>
    Routine,
    Prioritaire,
    Immediat,
    Flash
}
