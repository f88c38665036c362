namespace LanbeLia.Domain.Enums;

/// <summary>Priorité d'une tâche.</summary>
public enum PrioriteTache
{
    /// <summary>
    /// Declared from least to most urgent, so comparing values orders by urgency.
    /// </summary>
    Basse,
    Normale,
    Haute,
    Urgente
}
