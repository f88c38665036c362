/*
 * Creates, edits, deactivates and reorders local organisational structures through the repository,
 * and returns DTOs built by OrganizationMapper. Creation and update normalise the request the same
 * way. Required texts are trimmed, the sigle is upper-cased and enum fields are parsed. The level
 * is computed from the type and the parent, and HierarchyRules then checks the parent–child pair
 * before saving. Every lookup by id goes through ChargerAsync, so an unknown structure or parent
 * stops the call with a DomainException before anything is written.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Services;

/// <summary>
/// Structures locales : niveau et rattachement vérifiés par HierarchyRules, désactivées plutôt
/// que supprimées.
/// </summary>
public sealed class StructureOrganisationnelleService : IStructureOrganisationnelleService
{
    private readonly IStructureOrganisationnelleRepository _structures;
    public StructureOrganisationnelleService(IStructureOrganisationnelleRepository structures) { _structures = structures; }

    public async Task<IReadOnlyList<StructureOrganisationnelleDto>> ListAsync(CancellationToken cancellationToken = default)
        => (await _structures.ListAsync(cancellationToken)).Select(OrganizationMapper.ToDto).ToList();

    public async Task<StructureOrganisationnelleDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => OrganizationMapper.ToDto(await ChargerAsync(id, cancellationToken));

    public async Task<StructureOrganisationnelleDto> CreateAsync(CreateStructureRequest request, CancellationToken cancellationToken = default)
    {
        var type = Lire<TypeStructure>(request.TypeStructure, "Type de structure");
        // A given ParentId must exist, since ChargerAsync throws before the structure is built.
        // Without a ParentId the structure becomes a root, and no parent–child check runs.
        var parent = request.ParentId is { } parentId ? await ChargerAsync(parentId, cancellationToken) : null;
        var structure = new StructureOrganisationnelle
        {
            Id = Guid.NewGuid(),
            Sigle = ValiderTexte(request.Sigle, "sigle").ToUpperInvariant(),
            Libelle = ValiderTexte(request.Libelle, "libellé"),
            TypeStructure = type,
            Niveau = HierarchyRules.NiveauPour(type, parent),
            ParentId = parent?.Id,
            Rattachement = Lire<Rattachement>(request.Rattachement, "Rattachement"),
            Cote = Lire<CoteAppui>(request.Cote, "Côté"),
            EstActive = true,
            // Sans ordre demandé, la nouvelle structure se place après ses sœurs.
            OrdreAffichage = request.OrdreAffichage ?? await _structures.MaxOrdreAffichageAsync(parent?.Id, cancellationToken) + 1,
        };
        // The pair check runs after every field is set, so it sees the computed level and the
        // parsed values; if it throws, nothing is added.
        if (parent is not null) HierarchyRules.EnsureValidParentChild(parent, structure);
        await _structures.AddAsync(structure, cancellationToken);
        return OrganizationMapper.ToDto(structure);
    }

    public async Task<StructureOrganisationnelleDto> UpdateAsync(Guid id, UpdateStructureRequest request, CancellationToken cancellationToken = default)
    {
        // The loaded entity is changed only after the cycle check below. That check reads the
        // stored (Id, ParentId) pairs, so a refusal writes nothing.
        var structure = await ChargerAsync(id, cancellationToken);
        // Un parent pris dans le sous-arbre de la structure fermerait une boucle.
        if (request.ParentId is { } nouveauParent
            && new ArbreOrganisation((await _structures.ListAsync(cancellationToken)).Select(s => (s.Id, s.ParentId))).EstDansSousArbre(id, nouveauParent))
            throw new DomainException("Une structure ne peut pas être rattachée à elle-même ni à l'une de ses subordonnées.");
        var type = Lire<TypeStructure>(request.TypeStructure, "Type de structure");
        var parent = request.ParentId is { } parentId ? await ChargerAsync(parentId, cancellationToken) : null;
        structure.Sigle = ValiderTexte(request.Sigle, "sigle").ToUpperInvariant();
        structure.Libelle = ValiderTexte(request.Libelle, "libellé");
        structure.TypeStructure = type;
        structure.Niveau = HierarchyRules.NiveauPour(type, parent);
        // A request without ParentId moves the structure to the root.
        structure.ParentId = parent?.Id;
        structure.Rattachement = Lire<Rattachement>(request.Rattachement, "Rattachement");
        structure.Cote = Lire<CoteAppui>(request.Cote, "Côté");
        // Unlike CreateAsync, no order is computed here: the request's value is stored as given.
        structure.OrdreAffichage = request.OrdreAffichage;
        structure.EstActive = request.EstActive;
        structure.EmpilementVerticalFeuilles = request.EmpilementVerticalFeuilles;
        if (parent is not null) HierarchyRules.EnsureValidParentChild(parent, structure);
        await _structures.UpdateAsync(structure, cancellationToken);
        return OrganizationMapper.ToDto(structure);
    }

    public async Task DeactivateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var structure = await ChargerAsync(id, cancellationToken);
        // Only this row is flagged; its children keep their own EstActive and ParentId.
        structure.EstActive = false;
        await _structures.UpdateAsync(structure, cancellationToken);
    }

    public async Task MoveAsync(Guid id, int direction, CancellationToken cancellationToken = default)
    {
        var structure = await ChargerAsync(id, cancellationToken);
        // Sisters share the same ParentId, and root structures match each other through null ==
        // null. Ties on OrdreAffichage fall back to the sigle, ignoring case.
        var soeurs = (await _structures.ListAsync(cancellationToken))
            .Where(s => s.ParentId == structure.ParentId)
            .OrderBy(s => s.OrdreAffichage).ThenBy(s => s.Sigle, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var index = soeurs.FindIndex(s => s.Id == id);
        // Math.Sign limits a move to one place whatever the magnitude: a direction of 3 at index 1
        // targets index 2.
        var cible = index + Math.Sign(direction);
        // Pas de voisine dans la direction demandée : rien ne bouge.
        if (direction == 0 || cible < 0 || cible >= soeurs.Count) return;
        (soeurs[index], soeurs[cible]) = (soeurs[cible], soeurs[index]);
        // Les rangs sont renumérotés de façon contiguë pour que l'échange soit toujours visible.
        for (var i = 0; i < soeurs.Count; i++) soeurs[i].OrdreAffichage = i;
        // Example: orders A=0, B=5, C=5 sort as A, B, C. Moving C with -1 swaps it with B and
        // saves A=0, C=1, B=2, so every sister is rewritten.
        await _structures.UpdateRangeAsync(soeurs, cancellationToken);
    }

    private async Task<StructureOrganisationnelle> ChargerAsync(Guid id, CancellationToken cancellationToken)
        => await _structures.GetByIdAsync(id, cancellationToken) ?? throw new DomainException("Structure introuvable.");

    /// <summary>
    /// Blank or whitespace-only input is refused; otherwise the value comes back trimmed, so "  dg
    /// " gives "dg", which becomes "DG" for a sigle.
    /// </summary>
    private static string ValiderTexte(string valeur, string champ)
        => string.IsNullOrWhiteSpace(valeur) ? throw new DomainException($"Le {champ} est obligatoire.") : valeur.Trim();

    /// <summary>
    /// Enum.TryParse also accepts numeric text, so IsDefined catches a number that parses but names
    /// no member. For example, "99" is refused unless 99 is a defined value. Names match ignoring
    /// case.
    /// </summary>
    private static T Lire<T>(string valeur, string champ) where T : struct, Enum
        => Enum.TryParse<T>(valeur, ignoreCase: true, out var v) && Enum.IsDefined(v) ? v : throw new DomainException($"{champ} inconnu : {valeur}.");
}
