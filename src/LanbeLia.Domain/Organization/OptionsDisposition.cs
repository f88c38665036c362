namespace LanbeLia.Domain.Organization;

/// <summary>
/// Dimensions utilisées par <see cref="OrganigrammeLayout"/> (unités du canevas).
/// Valeurs par défaut : new(200, 84, 24, 64, 24, 40, 28).
/// </summary>
/// <param name="LargeurCarte">Largeur d'une carte.</param>
/// <param name="HauteurCarte">Hauteur d'une carte sans hauteur propre.</param>
/// <param name="EcartHorizontal">Écart entre sous-arbres voisins (et entre arbres racines).</param>
/// <param name="EcartVertical">Écart entre une carte et ses enfants subordonnés.</param>
/// <param name="Marge">Marge autour du dessin (abscisse et ordonnée de départ).</param>
/// <param name="EcartAppui">Écart entre une bande d'appui et l'arbre subordonné.</param>
/// <param name="RetraitEmpilement">Retrait horizontal de la colonne de feuilles empilées sous leur parent.</param>
public sealed record OptionsDisposition(
    double LargeurCarte,
    double HauteurCarte,
    double EcartHorizontal,
    double EcartVertical,
    double Marge,
    double EcartAppui,
    double RetraitEmpilement);
