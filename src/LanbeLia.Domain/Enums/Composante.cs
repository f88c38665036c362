namespace LanbeLia.Domain.Enums;

/// <summary>Composantes de l'armée couvertes par le modèle organique (T1 §4.21.29 à §4.21.40).</summary>
public enum Composante
{
    /// <summary>
    /// Commun sits apart from the four branch values.
    /// </summary>
    Terre,
    Air,
    Marine,
    Gendarmerie,
    Commun
}
