namespace LanbeLia.Domain.Enums;

/// <summary>Types de documents d'édition, chacun avec son ébauche.</summary>
public enum TypeDocumentEdition
{
    /// <summary>
    /// Each member expects its own template.
    /// </summary>
    Chronogramme,
    Pta,
    RapportEvaluation
}
