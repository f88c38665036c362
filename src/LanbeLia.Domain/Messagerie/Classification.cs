namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Niveau de classification d'un message, borné aux niveaux non classifiés : « Non Protégé » et
/// « Diffusion Restreinte ».
/// </summary>
public enum Classification
{
    /// <summary>
    /// Default value, the lowest level.
    /// </summary>
    NonProtege,
    DiffusionRestreinte
}
