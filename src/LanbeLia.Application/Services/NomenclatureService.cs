/*
 * Serves the budget nomenclature: lists elements by parent or by level, and creates one child
 * element. Both lists return elements sorted by full code and mapped to DTOs. Creation first finds
 * the author structure, then loads the optional parent and builds the full code from the parent's
 * code and the local segment. It refuses a code that already exists, and only then builds and
 * stores the new element.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Services;

/// <summary>
/// Cas d'usage de la nomenclature budgétaire : consultation et création d'un élément enfant.
/// Les codes composés héritent du code du parent, jamais ressaisi.
/// </summary>
public sealed class NomenclatureService : INomenclatureService
{
    private readonly INomenclatureRepository _nomenclature;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly IParametresLocauxRepository _parametres;

    public NomenclatureService(
        INomenclatureRepository nomenclature,
        IStructureOrganisationnelleRepository structures,
        IParametresLocauxRepository parametres)
    {
        _nomenclature = nomenclature;
        _structures = structures;
        _parametres = parametres;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ElementNomenclatureDto>> ListAsync(
        Guid? parentId,
        CancellationToken cancellationToken = default)
    {
        var elements = await _nomenclature.ListAsync(parentId, cancellationToken);
        // The sort is done here rather than in the repository, so results come out in CodeComplet
        // order whatever order the repository returns.
        return elements.OrderBy(x => x.CodeComplet).Select(OrganizationMapper.ToDto).ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ElementNomenclatureDto>> ListByNiveauAsync(
        int niveau,
        CancellationToken cancellationToken = default)
    {
        var elements = await _nomenclature.ListByNiveauAsync(niveau, cancellationToken);
        return elements.OrderBy(x => x.CodeComplet).Select(OrganizationMapper.ToDto).ToList();
    }

    /// <inheritdoc />
    public async Task<ElementNomenclatureDto> CreateEnfantAsync(
        CreateElementNomenclatureRequest request,
        CancellationToken cancellationToken = default)
    {
        // Local settings are loaded on every call. Their active structure is used only when the
        // request names no author structure, and a structure id that matches nothing is refused.
        var parametres = await _parametres.GetAsync(cancellationToken);
        var auteur = await _structures.GetByIdAsync(
            request.StructureAuteurId ?? parametres.StructureActiveId, cancellationToken)
            ?? throw new DomainException("Structure auteur introuvable.");

        ElementNomenclature? parent = null;
        // A null ParentId creates a root element. A ParentId that matches no element is an error
        // and does not fall back to the root.
        if (request.ParentId is { } parentId)
        {
            parent = await _nomenclature.GetByIdAsync(parentId, cancellationToken)
                ?? throw new DomainException("Nœud parent de nomenclature introuvable.");
        }

        // The full code is composed before anything is built so it can be checked for uniqueness.
        // For a root, the parent code passed in is null.
        var codeComplet = NomenclatureRules.ComposeCodeComplet(parent?.CodeComplet, request.SegmentLocal);
        if (await _nomenclature.GetByCodeAsync(codeComplet, cancellationToken) is not null)
        {
            throw new DomainException($"Le code de nomenclature « {codeComplet} » existe déjà.");
        }

        var created = NomenclatureRules.CreerEnfant(
            parent, auteur, request.SegmentLocal, request.Libelle);
        await _nomenclature.AddAsync(created, cancellationToken);
        return OrganizationMapper.ToDto(created);
    }
}
