namespace LanbeLia.Domain.Organization;

/// <summary>
/// Position d'un nœud : coin haut gauche de sa carte, en unités du canevas.
/// </summary>
/// <param name="X">Abscisse du bord gauche de la carte.</param>
/// <param name="Y">Ordonnée du bord haut de la carte.</param>
public sealed record PositionNoeud(double X, double Y);
