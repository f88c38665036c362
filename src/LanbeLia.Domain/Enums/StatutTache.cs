namespace LanbeLia.Domain.Enums;

/// <summary>Statut du cycle de vie d'une tâche.</summary>
public enum StatutTache
{
    /// <summary>
    /// Default value for a new task.
    /// </summary>
    AFaire,
    EnCours,
    EnAttente,
    Terminee,
    Abandonnee
}
