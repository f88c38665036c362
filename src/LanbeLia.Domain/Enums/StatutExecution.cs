namespace LanbeLia.Domain.Enums;

/// <summary>
/// Statut du cycle de vie d'une entrée planifiée, indépendant de sa nature ponctuelle ou permanente.
/// </summary>
public enum StatutExecution
{
    /// <summary>
    /// Default value for a fresh entry.
    /// </summary>
    NonCommence,
    EnCours,
    EnAttente,
    Termine,
    Reporte
}
