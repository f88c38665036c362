/*
 * Manages planned activity lines through the line repository: listing sorted by hierarchical code,
 * lookup by id, creation, update and deletion. Create and update follow the same sequence.
 * Responsible structures are resolved into ids plus a sigles label, and mandatory planning fields
 * are checked. Local parameters are then read for the active structure, and the request is
 * enriched from a nomenclature node when one is given. Finally the request is mapped onto the
 * entity, whose responsables list is rebuilt before it is persisted. Enrichment walks the
 * nomenclature tree upward to copy the labels of the level 1 and level 2 ancestors. Invalid input
 * and missing records are reported as DomainException.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Planning;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Services;

public sealed class LigneActiviteService : ILigneActiviteService
{
    private readonly ILigneActiviteRepository _repository;
    private readonly INomenclatureRepository _nomenclature;
    /// <summary>
    /// Supplies StructureActiveId, which becomes the owner structure whenever a create or update
    /// request leaves StructureProprietaireId null.
    /// </summary>
    private readonly IParametresLocauxRepository _parametres;
    /// <summary>
    /// Queried once per responsible id, to confirm the structure exists and EstActive is set, and
    /// to collect its Sigle for the label.
    /// </summary>
    private readonly IStructureOrganisationnelleRepository _structures;

    public LigneActiviteService(
        ILigneActiviteRepository repository,
        INomenclatureRepository nomenclature,
        IParametresLocauxRepository parametres,
        IStructureOrganisationnelleRepository structures)
    {
        _repository = repository;
        _nomenclature = nomenclature;
        _parametres = parametres;
        _structures = structures;
    }

    public async Task<IReadOnlyList<LigneActivitePlanifieeDto>> ListAsync(CancellationToken cancellationToken = default)
    {
        var rows = await _repository.ListAsync(cancellationToken);
        // Sorting is done in memory on whatever the repository returns, so the repository's own
        // order has no effect on the result.
        return rows
            .OrderBy(l => l.CodeHierarchique)
            .Select(LigneActiviteMapper.ToDto)
            .ToList();
    }

    public async Task<LigneActivitePlanifieeDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var ligne = await _repository.GetByIdAsync(id, cancellationToken);
        // An unknown id yields null here, whereas UpdateAsync and DeleteAsync throw
        // DomainException for the same case.
        return ligne is null ? null : LigneActiviteMapper.ToDto(ligne);
    }

    public async Task<LigneActivitePlanifieeDto> CreateAsync(CreateLigneActiviteRequest request, CancellationToken cancellationToken = default)
    {
        // Resolution runs before validation so that ValidatePlanningFields checks the resolved
        // sigles label rather than the raw StructureResponsable text; a request with valid ids but
        // a blank free-text label therefore passes.
        var (responsableIds, siglesLabel) = await ResolveResponsablesAsync(request.ResponsableIds, request.StructureResponsable, cancellationToken);
        // TacheDetail is checked as the caller sent it, before enrichment runs.
        ValidatePlanningFields(request.TacheDetail, siglesLabel, request.IndicateurPerformance, request.CibleReference);
        var parametres = await _parametres.GetAsync(cancellationToken);
        // The with-expression swaps in the deduplicated ids and the formatted label, so enrichment
        // and the mapper see the resolved values instead of the caller's.
        var enriched = await EnrichCreateAsync(request with { StructureResponsable = siglesLabel, ResponsableIds = responsableIds }, parametres.StructureActiveId, cancellationToken);
        var entity = LigneActiviteMapper.FromCreateRequest(enriched);
        // Links are built from the resolved ids, using the Id already present on the entity
        // returned by FromCreateRequest; when the fallback label was used the list is empty.
        entity.Responsables = responsableIds
            .Select(id => new LigneActiviteResponsable { LigneId = entity.Id, StructureId = id })
            .ToList();
        await _repository.AddAsync(entity, cancellationToken);
        // The DTO is built from the in-memory entity after AddAsync, not re-read from the
        // repository.
        return LigneActiviteMapper.ToDto(entity);
    }

    public async Task<LigneActivitePlanifieeDto> UpdateAsync(Guid id, UpdateLigneActiviteRequest request, CancellationToken cancellationToken = default)
    {
        var (responsableIds, siglesLabel) = await ResolveResponsablesAsync(request.ResponsableIds, request.StructureResponsable, cancellationToken);
        ValidatePlanningFields(request.TacheDetail, siglesLabel, request.IndicateurPerformance, request.CibleReference);
        // The entity is loaded only after the input is resolved and validated, so bad input is
        // reported before an unknown id.
        var entity = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new DomainException("Activité introuvable.");
        var parametres = await _parametres.GetAsync(cancellationToken);
        var enriched = await EnrichUpdateAsync(request with { StructureResponsable = siglesLabel, ResponsableIds = responsableIds }, parametres.StructureActiveId, cancellationToken);
        LigneActiviteMapper.ApplyUpdate(entity, enriched);
        // The responsables collection is replaced as a whole rather than merged with the existing
        // links.
        entity.Responsables = responsableIds
            .Select(sid => new LigneActiviteResponsable { LigneId = entity.Id, StructureId = sid })
            .ToList();
        await _repository.UpdateAsync(entity, cancellationToken);
        return LigneActiviteMapper.ToDto(entity);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Loading first turns an unknown id into a DomainException instead of passing it on to the
        // repository's DeleteAsync.
        var entity = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new DomainException("Activité introuvable.");
        await _repository.DeleteAsync(entity.Id, cancellationToken);
    }

    /// <summary>
    /// A partir d'une liste d'ids: charge chaque structure, vérifie qu'elle est active et retourne le couple (ids, sigles formatés).
    /// Si la liste est vide, retombe sur la chaîne libre fournie par l'appelant pour ne pas casser les workflows existants.
    /// </summary>
    private async Task<(IReadOnlyList<Guid> Ids, string SiglesLabel)> ResolveResponsablesAsync(
        IReadOnlyList<Guid> responsableIds, string? fallbackLabel, CancellationToken cancellationToken)
    {
        // Normalises the input: null becomes empty, Guid.Empty entries are dropped, and duplicates
        // are removed while keeping first-seen order; for example [A, Empty, A, B] becomes [A, B].
        var ids = (responsableIds ?? Array.Empty<Guid>()).Where(id => id != Guid.Empty).Distinct().ToList();
        if (ids.Count > 0)
        {
            var sigles = new List<string>();
            // Each structure is fetched with its own awaited call, one after another; the first
            // missing or inactive structure aborts the whole operation with its id or sigle in the
            // message.
            foreach (var id in ids)
            {
                var s = await _structures.GetByIdAsync(id, cancellationToken)
                    ?? throw new DomainException($"Structure acteur introuvable : {id}.");
                if (!s.EstActive)
                {
                    throw new DomainException($"La structure « {s.Sigle} » est inactive.");
                }
                sigles.Add(s.Sigle);
            }
            // The label comes from AffectationActeurs.FormaterSigles over the collected sigles, in
            // the same order as the ids.
            return (ids, AffectationActeurs.FormaterSigles(sigles)!);
        }

        // The free-text fallback applies only when no non-empty id remains; a null, empty or
        // whitespace label is rejected.
        if (string.IsNullOrWhiteSpace(fallbackLabel))
        {
            throw new DomainException("Au moins un acteur / responsable est obligatoire.");
        }

        // Returning no ids means the caller attaches no Responsables links, and only the trimmed
        // label is stored.
        return (Array.Empty<Guid>(), fallbackLabel.Trim());
    }

    private async Task<CreateLigneActiviteRequest> EnrichCreateAsync(CreateLigneActiviteRequest request, Guid structureActiveId, CancellationToken cancellationToken)
    {
        // With a node, CodeHierarchique always comes from the node's CodeComplet. CategorieTitre
        // and Activite take the ancestor labels when found and fall back to the request values
        // otherwise.
        if (request.NomenclatureId is { } noeudId)
        {
            var noeud = await _nomenclature.GetByIdAsync(noeudId, cancellationToken)
                ?? throw new DomainException("Nœud de nomenclature introuvable.");

            // Both lookups start from the same node; if the node itself sits at level 1, the level
            // 2 search only climbs upward through its parents.
            var domaineSnapshot = await ResolveAncestorLibelleAsync(noeud, 1, cancellationToken);
            var missionSnapshot = await ResolveAncestorLibelleAsync(noeud, 2, cancellationToken);
            return new CreateLigneActiviteRequest
            {
                NomenclatureId = noeud.Id,
                StructureProprietaireId = request.StructureProprietaireId ?? structureActiveId,
                CodeHierarchique = noeud.CodeComplet,
                CategorieTitre = domaineSnapshot ?? request.CategorieTitre,
                Activite = missionSnapshot ?? request.Activite,
                TacheDetail = string.IsNullOrWhiteSpace(request.TacheDetail) ? noeud.Libelle : request.TacheDetail,
                StructureResponsable = request.StructureResponsable,
                IndicateurPerformance = request.IndicateurPerformance,
                UniteMesure = request.UniteMesure,
                CibleReference = request.CibleReference,
                MoyensVerification = request.MoyensVerification,
                SourceFonds = request.SourceFonds,
                MoisPlanifies = request.MoisPlanifies,
                CibleT1 = request.CibleT1,
                CibleT2 = request.CibleT2,
                CibleT3 = request.CibleT3,
                CibleT4 = request.CibleT4,
                ResponsableIds = request.ResponsableIds,
            };
        }

        // Without a node, the domain and mission texts must come from the request itself, and
        // CodeHierarchique is kept as given.
        if (string.IsNullOrWhiteSpace(request.CategorieTitre))
        {
            throw new DomainException("Le domaine est obligatoire (ou fournissez NomenclatureId).");
        }

        if (string.IsNullOrWhiteSpace(request.Activite))
        {
            throw new DomainException("La mission / activité est obligatoire (ou fournissez NomenclatureId).");
        }

        // A fresh request is built, so only the listed properties carry over from the caller's
        // request.
        return new CreateLigneActiviteRequest
        {
            NomenclatureId = null,
            StructureProprietaireId = request.StructureProprietaireId ?? structureActiveId,
            CodeHierarchique = request.CodeHierarchique,
            CategorieTitre = request.CategorieTitre,
            Activite = request.Activite,
            TacheDetail = request.TacheDetail,
            StructureResponsable = request.StructureResponsable,
            IndicateurPerformance = request.IndicateurPerformance,
            UniteMesure = request.UniteMesure,
            CibleReference = request.CibleReference,
            MoyensVerification = request.MoyensVerification,
            SourceFonds = request.SourceFonds,
            MoisPlanifies = request.MoisPlanifies,
            CibleT1 = request.CibleT1,
            CibleT2 = request.CibleT2,
            CibleT3 = request.CibleT3,
            CibleT4 = request.CibleT4,
            ResponsableIds = request.ResponsableIds,
        };
    }

    /// <summary>
    /// Mirrors EnrichCreateAsync, and also carries the period results, verification source, status
    /// and justification comments, which are never derived from the nomenclature.
    /// </summary>
    private async Task<UpdateLigneActiviteRequest> EnrichUpdateAsync(UpdateLigneActiviteRequest request, Guid structureActiveId, CancellationToken cancellationToken)
    {
        if (request.NomenclatureId is { } noeudId)
        {
            var noeud = await _nomenclature.GetByIdAsync(noeudId, cancellationToken)
                ?? throw new DomainException("Nœud de nomenclature introuvable.");

            var domaineSnapshot = await ResolveAncestorLibelleAsync(noeud, 1, cancellationToken);
            var missionSnapshot = await ResolveAncestorLibelleAsync(noeud, 2, cancellationToken);
            // As in creation, the node fixes CodeHierarchique and may override CategorieTitre and
            // Activite from its ancestors.
            return new UpdateLigneActiviteRequest
            {
                NomenclatureId = noeud.Id,
                StructureProprietaireId = request.StructureProprietaireId ?? structureActiveId,
                CodeHierarchique = noeud.CodeComplet,
                CategorieTitre = domaineSnapshot ?? request.CategorieTitre,
                Activite = missionSnapshot ?? request.Activite,
                TacheDetail = string.IsNullOrWhiteSpace(request.TacheDetail) ? noeud.Libelle : request.TacheDetail,
                StructureResponsable = request.StructureResponsable,
                IndicateurPerformance = request.IndicateurPerformance,
                UniteMesure = request.UniteMesure,
                CibleReference = request.CibleReference,
                MoyensVerification = request.MoyensVerification,
                SourceFonds = request.SourceFonds,
                MoisPlanifies = request.MoisPlanifies,
                CibleT1 = request.CibleT1,
                CibleT2 = request.CibleT2,
                CibleT3 = request.CibleT3,
                CibleT4 = request.CibleT4,
                ResultatAttenduPeriode = request.ResultatAttenduPeriode,
                ResultatObtenuPeriode = request.ResultatObtenuPeriode,
                SourceVerificationObtenue = request.SourceVerificationObtenue,
                Statut = request.Statut,
                CommentairesJustificatifs = request.CommentairesJustificatifs,
                ResponsableIds = request.ResponsableIds,
            };
        }

        // Same rule as creation: without a node, both the domain and the mission must be supplied.
        if (string.IsNullOrWhiteSpace(request.CategorieTitre))
        {
            throw new DomainException("Le domaine est obligatoire (ou fournissez NomenclatureId).");
        }

        if (string.IsNullOrWhiteSpace(request.Activite))
        {
            throw new DomainException("La mission / activité est obligatoire (ou fournissez NomenclatureId).");
        }

        // This branch is reached only when NomenclatureId is null, so copying it keeps it null.
        return new UpdateLigneActiviteRequest
        {
            NomenclatureId = request.NomenclatureId,
            StructureProprietaireId = request.StructureProprietaireId ?? structureActiveId,
            CodeHierarchique = request.CodeHierarchique,
            CategorieTitre = request.CategorieTitre,
            Activite = request.Activite,
            TacheDetail = request.TacheDetail,
            StructureResponsable = request.StructureResponsable,
            IndicateurPerformance = request.IndicateurPerformance,
            UniteMesure = request.UniteMesure,
            CibleReference = request.CibleReference,
            MoyensVerification = request.MoyensVerification,
            SourceFonds = request.SourceFonds,
            MoisPlanifies = request.MoisPlanifies,
            CibleT1 = request.CibleT1,
            CibleT2 = request.CibleT2,
            CibleT3 = request.CibleT3,
            CibleT4 = request.CibleT4,
            ResultatAttenduPeriode = request.ResultatAttenduPeriode,
            ResultatObtenuPeriode = request.ResultatObtenuPeriode,
            SourceVerificationObtenue = request.SourceVerificationObtenue,
            Statut = request.Statut,
            CommentairesJustificatifs = request.CommentairesJustificatifs,
            ResponsableIds = request.ResponsableIds,
        };
    }

    /// <summary>
    /// Checks run in a fixed order and the first blank field stops the call, so the caller sees
    /// only one message at a time. Here structureResponsable is the label already resolved by
    /// ResolveResponsablesAsync.
    /// </summary>
    private static void ValidatePlanningFields(string tacheDetail, string? structureResponsable, string? indicateurPerformance, string? cibleReference)
    {
        if (string.IsNullOrWhiteSpace(tacheDetail))
        {
            throw new DomainException("L'action / tâche est obligatoire.");
        }

        if (string.IsNullOrWhiteSpace(structureResponsable))
        {
            throw new DomainException("Les acteurs (structure responsable) sont obligatoires.");
        }

        if (string.IsNullOrWhiteSpace(indicateurPerformance))
        {
            throw new DomainException("L'indicateur de performance est obligatoire.");
        }

        if (string.IsNullOrWhiteSpace(cibleReference))
        {
            throw new DomainException("La cible est obligatoire.");
        }
    }

    /// <summary>Remonte l'arbre de nomenclature pour obtenir le libellé de l'ancêtre du niveau demandé.</summary>
    private async Task<string?> ResolveAncestorLibelleAsync(
        ElementNomenclature node, int targetNiveau, CancellationToken cancellationToken)
    {
        // The starting node counts as its own ancestor when it is already at the requested level.
        if (node.Niveau == targetNiveau)
        {
            return node.Libelle;
        }

        var cursor = node;
        // Climbs one parent per repository call until a node has no ParentId. For a level 3 node
        // with target 1, the walk fetches the level 2 parent (no match), then the level 1
        // grandparent, and returns its Libelle.
        while (cursor.ParentId is { } parentId)
        {
            var parent = await _nomenclature.GetByIdAsync(parentId, cancellationToken);
            // A dangling parent reference ends the search with null rather than an exception, so
            // the enrich methods fall back to the request's own text.
            if (parent is null)
            {
                return null;
            }

            if (parent.Niveau == targetNiveau)
            {
                return parent.Libelle;
            }

            cursor = parent;
        }

        // Reaching the root without meeting the requested level also yields null.
        return null;
    }
}
