/*
 * Applies an organisation chart import plan to stored structures and job positions inside one
 * database transaction. Existing structures and postes are loaded once into Id-keyed dictionaries
 * of tracked entities that the three steps share, each step saving its own changes. The
 * transaction is committed only after the last step; an exception skips the commit, so disposing
 * the transaction rolls back the intermediate saves. The change tracker is cleared on both paths
 * so the loaded entities do not stay tracked afterwards.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Infrastructure.Persistence;

/// <summary>
/// Applique un plan d'organigramme. Les sigles et codes des éléments renommés étant contraints
/// uniques, ils sont d'abord libérés par des valeurs temporaires. Les structures créées sont
/// ensuite enregistrées par niveaux (un parent doit exister avant ses enfants), puis les
/// modifications et désactivations sont appliquées.
/// </summary>
public sealed class SqliteOrganigrammeRepository : IOrganigrammeRepository
{
    private const string PrefixeTemporaire = "~";

    private readonly Data.PlanificationDbContext _db;

    public SqliteOrganigrammeRepository(Data.PlanificationDbContext db) => _db = db;

    public async Task AppliquerAsync(PlanImport plan, CancellationToken cancellationToken = default)
    {
        await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken);
        try
        {
            // Dictionary lookups in the later steps throw KeyNotFoundException for a plan Id
            // absent from the database, which aborts before the commit.
            var structures = await _db.Structures.ToDictionaryAsync(s => s.Id, cancellationToken);
            var postes = await _db.Postes.ToDictionaryAsync(p => p.Id, cancellationToken);

            await LibererSiglesEtCodesAsync(plan, structures, postes, cancellationToken);
            await AppliquerStructuresAsync(plan, structures, cancellationToken);
            await AppliquerPostesAsync(plan, postes, cancellationToken);

            await transaction.CommitAsync(cancellationToken);
        }
        finally
        {
            // Runs on success and failure alike, detaching every entity loaded or added here.
            _db.ChangeTracker.Clear();
        }
    }

    private async Task LibererSiglesEtCodesAsync(
        PlanImport plan,
        IReadOnlyDictionary<Guid, StructureOrganisationnelle> structures,
        IReadOnlyDictionary<Guid, PosteEmploi> postes,
        CancellationToken cancellationToken)
    {
        foreach (var cible in plan.StructuresAModifier)
        {
            var existante = structures[cible.Id];
            if (existante.Sigle != cible.Sigle)
            {
                // Temporary sigle: the prefix plus the first 31 hex digits of the Id, 32
                // characters in all; postes below get the prefix plus all 32 digits, 33
                // characters. Only rows whose value actually changes are renamed.
                existante.Sigle = PrefixeTemporaire + existante.Id.ToString("N")[..31];
            }
        }

        foreach (var cible in plan.PostesAModifier)
        {
            var existant = postes[cible.Id];
            if (existant.Code != cible.Code)
            {
                existant.Code = PrefixeTemporaire + existant.Id.ToString("N");
            }
        }

        // Saved before any final value is written, so a swap works: if A holds "DAF" and B "DRH"
        // and the plan exchanges them, both first become temporaries here, then take their new
        // sigles in the next step's save without colliding.
        await _db.SaveChangesAsync(cancellationToken);
    }

    private async Task AppliquerStructuresAsync(
        PlanImport plan,
        IReadOnlyDictionary<Guid, StructureOrganisationnelle> structures,
        CancellationToken cancellationToken)
    {
        // New structures are saved one level at a time in ascending Niveau order; a plan creating
        // levels 2, 3 and 3 issues two saves, level 2 first.
        foreach (var groupe in plan.StructuresACreer.GroupBy(s => s.Niveau).OrderBy(g => g.Key))
        {
            _db.Structures.AddRange(groupe.Select(Copier));
            await _db.SaveChangesAsync(cancellationToken);
        }

        foreach (var cible in plan.StructuresAModifier)
        {
            var existante = structures[cible.Id];
            existante.Sigle = cible.Sigle;
            existante.Libelle = cible.Libelle;
            existante.TypeStructure = cible.TypeStructure;
            existante.Niveau = cible.Niveau;
            existante.ParentId = cible.ParentId;
            existante.EstActive = cible.EstActive;
            existante.OrdreAffichage = cible.OrdreAffichage;
            existante.Rattachement = cible.Rattachement;
            existante.Cote = cible.Cote;
            existante.EmpilementVerticalFeuilles = cible.EmpilementVerticalFeuilles;
        }

        // Deactivation runs after modification, so an Id listed in both ends up inactive whatever
        // EstActive the modification set.
        foreach (var id in plan.StructuresADesactiver)
        {
            structures[id].EstActive = false;
        }

        // Modifications and deactivations of existing structures go out in this single save.
        await _db.SaveChangesAsync(cancellationToken);
    }

    private async Task AppliquerPostesAsync(
        PlanImport plan,
        IReadOnlyDictionary<Guid, PosteEmploi> postes,
        CancellationToken cancellationToken)
    {
        // Postes are inserted together without level ordering, after the structures are saved, so
        // a new poste's StructureId may refer to a structure created in the same plan.
        _db.Postes.AddRange(plan.PostesACreer.Select(Copier));

        foreach (var cible in plan.PostesAModifier)
        {
            var existant = postes[cible.Id];
            existant.Code = cible.Code;
            existant.Intitule = cible.Intitule;
            existant.StructureId = cible.StructureId;
            existant.PerimetreLectureStructureId = cible.PerimetreLectureStructureId;
            existant.EstChefStructure = cible.EstChefStructure;
            existant.Attributions = cible.Attributions;
            existant.EstActif = cible.EstActif;
            existant.OrdreAffichage = cible.OrdreAffichage;
        }

        // As for structures, deactivation overrides any EstActif set by a modification.
        foreach (var id in plan.PostesADesactiver)
        {
            postes[id].EstActif = false;
        }

        await _db.SaveChangesAsync(cancellationToken);
    }

    // Copies indépendantes : les instances fournies par le plan ne sont pas rattachées
    // telles quelles à cette instance de contexte.
    private static StructureOrganisationnelle Copier(StructureOrganisationnelle s) =>
        new()
        {
            Id = s.Id,
            Sigle = s.Sigle,
            Libelle = s.Libelle,
            TypeStructure = s.TypeStructure,
            Niveau = s.Niveau,
            ParentId = s.ParentId,
            EstActive = s.EstActive,
            OrdreAffichage = s.OrdreAffichage,
            Rattachement = s.Rattachement,
            Cote = s.Cote,
            EmpilementVerticalFeuilles = s.EmpilementVerticalFeuilles,
        };

    private static PosteEmploi Copier(PosteEmploi p) =>
        new()
        {
            Id = p.Id,
            Code = p.Code,
            Intitule = p.Intitule,
            StructureId = p.StructureId,
            PerimetreLectureStructureId = p.PerimetreLectureStructureId,
            EstChefStructure = p.EstChefStructure,
            Attributions = p.Attributions,
            EstActif = p.EstActif,
            OrdreAffichage = p.OrdreAffichage,
        };
}
