/*
 * Describes a grade by code, label, category, component and display text; only the category label
 * is optional and defaults to empty.
 */
namespace LanbeLia.Contracts.Comptes;

public sealed class GradeDto
{
    public required string Code { get; init; }

    public required string Libelle { get; init; }

    public required string Categorie { get; init; }

    public string CategorieLibelle { get; init; } = string.Empty;

    public required string Composante { get; init; }

    public bool EstPersonnalise { get; init; }

    public required string Affichage { get; init; }
}
