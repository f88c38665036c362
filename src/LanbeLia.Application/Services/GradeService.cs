/*
 * Serves the grade catalogue by merging the static official grades from CatalogueGrades with
 * custom grades read through the repository. It also lets administrators add custom grades and
 * turns user input into a grade code. ListerAsync and AjouterPersonnaliseAsync build the same DTO
 * shape, and custom grades are always tagged Composante.Commun with EstPersonnalise set to true.
 * Categories travel as enum-name strings, which CategorieOrdre and LibelleCategorie map to sort
 * ranks and display labels.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Contracts.Comptes;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Referentiels;

namespace LanbeLia.Application.Services;

/// <summary>Catalogue des grades : grades officiels RDC + grades personnalisés persistés.</summary>
public sealed class GradeService : IGradeService
{
    private readonly IGradeRepository _depot;
    /// <summary>
    /// Supplies EstAdministrateur, which gates AjouterPersonnaliseAsync.
    /// </summary>
    private readonly ISessionUtilisateur _session;

    public GradeService(IGradeRepository depot, ISessionUtilisateur session)
    {
        _depot = depot;
        _session = session;
    }

    public async Task<IReadOnlyList<GradeDto>> ListerAsync(CancellationToken cancellationToken = default)
    {
        var personnalises = await _depot.ListerAsync(cancellationToken);
        var officiels = CatalogueGrades.OfficielsTous.Select(VersDto);
        // Official entries come first in the concatenation, and GroupBy keeps source order within
        // each group. First() therefore keeps the official entry when a custom code matches it
        // ignoring case. The survivors are then sorted by category rank, then by Affichage.
        var fusion = officiels
            .Concat(personnalises.Select(p => new GradeDto
            {
                Code = p.Code,
                Libelle = p.Libelle,
                Categorie = p.Categorie,
                CategorieLibelle = LibelleCategorie(p.Categorie),
                Composante = Composante.Commun.ToString(),
                EstPersonnalise = true,
                Affichage = p.Code + " — " + p.Libelle
            }))
            // Un grade personnalisé ne doit jamais masquer un grade officiel (priorité officiel)
            .GroupBy(g => g.Code, StringComparer.OrdinalIgnoreCase)
            .Select(grp => grp.First())
            .OrderBy(g => CategorieOrdre(g.Categorie))
            .ThenBy(g => g.Affichage, StringComparer.OrdinalIgnoreCase);

        // The query is deferred, so the repository result is only merged, deduplicated and sorted
        // here.
        return fusion.ToList();
    }

    public async Task<GradeDto> AjouterPersonnaliseAsync(string code, string libelle, CancellationToken cancellationToken = default)
    {
        // Permission is checked before any normalisation or repository access.
        if (!_session.EstAdministrateur)
            throw new DomainException("Réservé aux administrateurs.");

        // The code returned by CreerPersonnalise is the one used both for the duplicate check and
        // for the stored entity.
        var grade = CatalogueGrades.CreerPersonnalise(code, libelle, CategorieGrade.Personnalise);
        if (await _depot.GetByCodeAsync(grade.Code, cancellationToken) is not null)
            throw new DomainException($"Le grade « {grade.Code} » existe déjà.");

        // The category is stored as the enum name, so LibelleCategorie later maps it to "Grades
        // personnalisés".
        var entite = new GradePersonnalise
        {
            Code = grade.Code,
            Libelle = grade.Libelle,
            Categorie = grade.Categorie.ToString()
        };
        await _depot.AjouterAsync(entite, cancellationToken);
        return new GradeDto
        {
            Code = entite.Code,
            Libelle = entite.Libelle,
            Categorie = entite.Categorie,
            CategorieLibelle = LibelleCategorie(entite.Categorie),
            Composante = Composante.Commun.ToString(),
            EstPersonnalise = true,
            Affichage = entite.Code + " — " + entite.Libelle
        };
    }

    /// <summary>
    /// The catalogue lookup by label or code runs first and needs no repository call. Only
    /// unresolved input is normalised, validated and then searched among custom grades.
    /// </summary>
    public async Task<string> NormaliserOuRejeterAsync(string grade, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(grade))
            throw new DomainException("Le grade est obligatoire.");

        // Résout aussi les libellés stockés au lieu du code
        var code = CatalogueGrades.ResoudreCodeDepuisLibelleOuCode(grade);
        if (code is not null)
            return code;
        // The normalised form is what gets validated, looked up and returned, not the raw input.
        code = CatalogueGrades.NormaliserCode(grade);
        CatalogueGrades.EnsureCodeValide(code);

        // Grade personnalisé déjà enregistré ?
        if (await _depot.GetByCodeAsync(code, cancellationToken) is not null)
            return code;

        throw new DomainException(
            $"Grade inconnu « {grade} ». Choisissez un grade dans la liste ou ajoutez-en un (code à 3 caractères).");
    }

    private static GradeDto VersDto(GradeMilitaire g) => new()
    {
        Code = g.Code,
        Libelle = g.Libelle,
        Categorie = g.Categorie.ToString(),
        CategorieLibelle = LibelleCategorie(g.Categorie.ToString()),
        Composante = g.Composante.ToString(),
        EstPersonnalise = g.EstPersonnalise,
        Affichage = g.Code + " — " + g.Libelle
    };

    /// <summary>
    /// Any other string, including Personnalise, ranks 5, so custom grades sort after every
    /// official category.
    /// </summary>
    private static int CategorieOrdre(string categorie) => categorie switch
    {
        nameof(CategorieGrade.OfficiersGeneraux) => 0,
        nameof(CategorieGrade.OfficiersSuperieurs) => 1,
        nameof(CategorieGrade.OfficiersSubalternes) => 2,
        nameof(CategorieGrade.SousOfficiers) => 3,
        nameof(CategorieGrade.MilitairesDuRang) => 4,
        _ => 5
    };

    /// <summary>
    /// Unrecognised category strings fall back to "Autres".
    /// </summary>
    internal static string LibelleCategorie(string categorie) => categorie switch
    {
        nameof(CategorieGrade.OfficiersGeneraux) => "Officiers généraux",
        nameof(CategorieGrade.OfficiersSuperieurs) => "Officiers supérieurs",
        nameof(CategorieGrade.OfficiersSubalternes) => "Officiers subalternes",
        nameof(CategorieGrade.SousOfficiers) => "Sous-officiers",
        nameof(CategorieGrade.MilitairesDuRang) => "Militaires du rang",
        nameof(CategorieGrade.Personnalise) => "Grades personnalisés",
        _ => "Autres"
    };
}
