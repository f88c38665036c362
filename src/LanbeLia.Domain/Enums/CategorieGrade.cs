namespace LanbeLia.Domain.Enums;

/// <summary>Catégories de grades militaires (organigramme hiérarchique).</summary>
public enum CategorieGrade
{
    /// <summary>
    /// Members run from highest to lowest category.
    /// </summary>
    OfficiersGeneraux,
    OfficiersSuperieurs,
    OfficiersSubalternes,
    SousOfficiers,
    MilitairesDuRang,
    /// <summary>Grades ajoutés localement, hors catalogue officiel.</summary>
    Personnalise
}
