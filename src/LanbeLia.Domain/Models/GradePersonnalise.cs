namespace LanbeLia.Domain.Models;

/// <summary>
/// Grade militaire ajouté par la structure auteur.
/// </summary>
public sealed class GradePersonnalise
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Code { get; set; } = string.Empty;       // court, ex. "AdjC"
    public string Libelle { get; set; } = string.Empty;    // libre, affiché à l'utilisateur
    /// <summary>
    /// Category is a free string defaulting to junior officers; nothing here checks it against a
    /// fixed list.
    /// </summary>
    public string Categorie { get; set; } = "OfficiersSubalternes";
    /// <summary>
    /// Creation timestamp taken in UTC with offset.
    /// </summary>
    public DateTimeOffset CreeLe { get; set; } = DateTimeOffset.UtcNow;
}
