using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Referentiels;

/// <summary>
/// Grade militaire codifié : code à 3 caractères, libellé, catégorie, composante et ancienneté (plus
/// elle est grande, plus le grade est élevé ; 0 pour un grade personnalisé).
/// </summary>
public sealed record GradeMilitaire(
    string Code,
    string Libelle,
    CategorieGrade Categorie,
    Composante Composante,
    int Anciennete,
    bool EstPersonnalise);
