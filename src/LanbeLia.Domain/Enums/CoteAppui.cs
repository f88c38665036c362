namespace LanbeLia.Domain.Enums;

/// <summary>Position relative de l'entité d'appui sur le tracé vertical du lien (§4.21.23 EFF-06).</summary>
public enum CoteAppui
{
    /// <summary>
    /// Only two sides; there is no centred position.
    /// </summary>
    Gauche,
    Droite
}
