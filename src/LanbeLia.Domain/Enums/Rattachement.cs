namespace LanbeLia.Domain.Enums;

/// <summary>Nature de la relation d'un élément de tâche à son assigné (§4.10.1) ; hors du FT le rattachement est forcément <see cref="Subordonne"/> (§4.10.2, E5-03).</summary>
public enum Rattachement
{
    /// <summary>
    /// Default value, matching the forced attachment outside the FT.
    /// </summary>
    Subordonne,
    Appui
}
