namespace LanbeLia.Domain.Enums;

/// <summary>Alignement du contenu d'une cellule dans les documents produits (annexe ébauche du document).</summary>
public enum AlignementCellule
{
    /// <summary>
    /// Member order gives the underlying values 0 to 2.
    /// </summary>
    Gauche,
    Centre,
    Droite
}
