using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Models;

/// <summary>
/// Tâche confiée à un poste d'emploi, découpée en étapes.
/// </summary>
public sealed class TachePersonnelle
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid PosteProprietaireId { get; set; }
    public string Titre { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string DonneurOrdre { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public PrioriteTache Priorite { get; set; }
    public StatutTache Statut { get; set; }
    public DateTime DateCreation { get; set; }
    /// <summary>
    /// Échéance sans heure ; null quand la tâche n'en a pas.
    /// </summary>
    public DateOnly? DateEcheance { get; set; }
    public DateTime? DateCloture { get; set; }

    public PosteEmploi? PosteProprietaire { get; set; }
    public ICollection<EtapeTache> Etapes { get; set; } = new List<EtapeTache>();
}
