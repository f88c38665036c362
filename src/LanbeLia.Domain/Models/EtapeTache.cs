namespace LanbeLia.Domain.Models;

/// <summary>
/// Étape (micro-tâche) d'une tâche personnelle : libellé, ordre, état coché.
/// </summary>
public sealed class EtapeTache
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid TacheId { get; set; }
    public string Libelle { get; set; } = string.Empty;
    public bool EstFaite { get; set; }
    /// <summary>
    /// Display position of the step within its task.
    /// </summary>
    public int Ordre { get; set; }
    /// <summary>
    /// Set when the step is checked; stays null while EstFaite is false.
    /// </summary>
    public DateTime? DateFaite { get; set; }

    public TachePersonnelle? Tache { get; set; }
}
