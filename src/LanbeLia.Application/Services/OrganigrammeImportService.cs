/*
 * Turns an uploaded org-chart file into a plan of changes to the stored structures and job posts,
 * then either reports on that plan or applies it. Simulation and import both go through
 * PreparerAsync. It converts and validates the file, and returns no plan if either step fails.
 * Otherwise it loads every stored structure and post, adds collisions with records missing from
 * the file, computes the diff, and adds the protections for the workstation's active structure,
 * active post and active accounts. Import applies the plan only when there are no errors at all.
 * The report counts always come from the plan and are zero when there is none.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Services;

/// <summary>
/// Cas d'usage de l'importation d'organigramme.
/// Simuler ne consulte que (la base n'est jamais touchée) ; Importer applique le plan.
/// </summary>
public sealed class OrganigrammeImportService : IOrganigrammeImportService
{
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly IPosteEmploiRepository _postes;
    private readonly IParametresLocauxRepository _parametres;
    private readonly IOrganigrammeRepository _organigramme;
    private readonly ICompteUtilisateurRepository _comptes;

    public OrganigrammeImportService(
        IStructureOrganisationnelleRepository structures,
        IPosteEmploiRepository postes,
        IParametresLocauxRepository parametres,
        IOrganigrammeRepository organigramme,
        ICompteUtilisateurRepository comptes)
    {
        _structures = structures;
        _postes = postes;
        _parametres = parametres;
        _organigramme = organigramme;
        _comptes = comptes;
    }

    /// <inheritdoc />
    public async Task<RapportImportDto> SimulerAsync(
        OrganigrammeFichierDto document,
        CancellationToken cancellationToken = default)
    {
        // After the diff has run, the plan is not null, so a simulation reports the plan's counts
        // even when collisions or protections added errors.
        var (plan, erreurs) = await PreparerAsync(document, cancellationToken);
        return Rapport(plan, erreurs, estApplique: false);
    }

    /// <inheritdoc />
    public async Task<RapportImportDto> ImporterAsync(
        OrganigrammeFichierDto document,
        CancellationToken cancellationToken = default)
    {
        var (plan, erreurs) = await PreparerAsync(document, cancellationToken);
        // Collision and protection errors leave a plan in place. The refusal report therefore
        // still shows what would have changed, with EstApplique false.
        if (plan is null || erreurs.Count > 0)
        {
            return Rapport(plan, erreurs, estApplique: false);
        }

        // An empty plan skips the repository call but is still reported as applied.
        if (!plan.EstVide)
        {
            await _organigramme.AppliquerAsync(plan, cancellationToken);
        }

        return Rapport(plan, erreurs, estApplique: true);
    }

    /// <summary>
    /// Convertit, valide et diffe le fichier. Le plan est nul (avec les erreurs remontées)
    /// dès que la conversion ou la validation échoue : un import en partie valide
    /// n'aurait pas de sens.
    /// </summary>
    private async Task<(PlanImport? Plan, List<ErreurOrganigramme> Erreurs)> PreparerAsync(
        OrganigrammeFichierDto document,
        CancellationToken cancellationToken)
    {
        // Conversion and validation errors are gathered together, so every error in the file is
        // reported at once before the database is read.
        var (noeuds, erreursConversion) = OrganigrammeMapper.VersDomaine(document);
        var validation = OrganigrammeValidation.Valider(noeuds);

        var erreurs = erreursConversion.Concat(validation.Erreurs).ToList();
        if (erreurs.Count > 0)
        {
            return (null, erreurs);
        }

        // The full lists are loaded because both the collision check and the diff need them.
        var structures = await _structures.ListAsync(cancellationToken);
        var postes = await _postes.ListAsync(cancellationToken);

        // Collisions do not stop the diff. They only add errors, which makes the import refuse.
        erreurs.AddRange(CollisionsAvecLaBase(noeuds, structures, postes));

        var plan = OrganigrammeDiff.Calculer(structures, postes, noeuds, validation.Niveaux);
        // Protections run on the computed plan because they concern what the plan would deactivate
        // or modify.
        erreurs.AddRange(await ProtectionsAsync(plan, cancellationToken));

        return (plan, erreurs);
    }

    /// <summary>
    /// Collisions de sigle ou de code avec la base : c'est un refus qui l'explique
    /// (et qui nomme la structure/le poste en cause) plutôt qu'un rejet brut par la base.
    /// </summary>
    private static IEnumerable<ErreurOrganigramme> CollisionsAvecLaBase(
        IReadOnlyList<NoeudOrganigramme> noeuds,
        IReadOnlyList<StructureOrganisationnelle> structures,
        IReadOnlyList<PosteEmploi> postes)
    {
        // Stored structures whose Id appears in the file are left out, so a node matching its own
        // stored sigle is not a collision. Example: node X "DAF" against stored X "DAF" passes,
        // while stored Y "daf" collides because the comparison ignores case.
        var idsNoeuds = noeuds.Select(n => n.Id).ToHashSet();
        var siglesHorsFichier = structures.Where(s => !idsNoeuds.Contains(s.Id)).ToLookup(s => s.Sigle, StringComparer.OrdinalIgnoreCase);

        // The file's sigle is trimmed before the lookup, but stored sigles are used exactly as
        // they are.
        foreach (var noeud in noeuds.Where(n => siglesHorsFichier.Contains(n.Sigle.Trim())))
        {
            yield return new ErreurOrganigramme(noeud.Id,
                $"Le sigle « {noeud.Sigle} » est déjà utilisé en base par une autre structure (absente du fichier).");
        }

        // Post ids are gathered across all nodes, so a post that moves to another node is still
        // treated as itself and not as a collision.
        var idsPostes = noeuds.SelectMany(n => n.Postes).Select(p => p.Id).ToHashSet();
        var codesHorsFichier = postes.Where(p => !idsPostes.Contains(p.Id)).ToLookup(p => p.Code, StringComparer.OrdinalIgnoreCase);

        foreach (var noeud in noeuds)
        {
            // Each collision is reported against the node that holds the colliding post.
            foreach (var poste in noeud.Postes.Where(p => codesHorsFichier.Contains(p.Code.Trim())))
            {
                yield return new ErreurOrganigramme(noeud.Id,
                    $"Le code de poste « {poste.Code} » est déjà utilisé en base par un autre poste (absent du fichier).");
            }
        }
    }

    private async Task<IEnumerable<ErreurOrganigramme>> ProtectionsAsync(
        PlanImport plan,
        CancellationToken cancellationToken)
    {
        var parametres = await _parametres.GetAsync(cancellationToken);
        var erreurs = new List<ErreurOrganigramme>();

        // The active structure counts as set aside if the plan deactivates it, or if the plan
        // modifies it into an inactive state.
        var structureActiveEcartee = plan.StructuresADesactiver.Contains(parametres.StructureActiveId)
            || plan.StructuresAModifier.Any(s => s.Id == parametres.StructureActiveId && !s.EstActive);
        if (structureActiveEcartee)
        {
            erreurs.Add(new ErreurOrganigramme(parametres.StructureActiveId,
                "La structure active du poste de travail ne peut pas être désactivée : changez-la d'abord dans les paramètres."));
        }

        // With no active post configured, this check is skipped. The error is attached to no node.
        if (parametres.PosteActifId is { } posteActif
            && (plan.PostesADesactiver.Contains(posteActif)
                || plan.PostesAModifier.Any(p => p.Id == posteActif && !p.EstActif)))
        {
            erreurs.Add(new ErreurOrganigramme(null,
                "Le poste actif du poste de travail ne peut pas être désactivé : changez-le d'abord dans les paramètres."));
        }

        // Posts deactivated directly and posts modified into an inactive state go into one set, so
        // accounts are checked against both.
        var postesDesactives = plan.PostesADesactiver.Concat(
            plan.PostesAModifier.Where(p => !p.EstActif).Select(p => p.Id)).ToHashSet();
        // Only active accounts block the import, and each one adds its own error. Inactive
        // accounts on deactivated posts are accepted.
        foreach (var compte in (await _comptes.ListAsync(cancellationToken))
            .Where(c => c.EstActif && postesDesactives.Contains(c.PosteEmploiId)))
        {
            erreurs.Add(new ErreurOrganigramme(null,
                $"Le poste du compte « {compte.Identifiant} » ne peut pas être désactivé : réaffectez ou désactivez d'abord ce compte."));
        }

        return erreurs;
    }

    /// <summary>
    /// Errors are mapped to DTOs. With a null plan every count is zero.
    /// </summary>
    private static RapportImportDto Rapport(
        PlanImport? plan,
        IReadOnlyList<ErreurOrganigramme> erreurs,
        bool estApplique) => new()
        {
            EstApplique = estApplique,
            Erreurs = erreurs.Select(OrganigrammeMapper.ToDto).ToList(),
            StructuresCreees = plan?.StructuresACreer.Count ?? 0,
            StructuresModifiees = plan?.StructuresAModifier.Count ?? 0,
            StructuresDesactivees = plan?.StructuresADesactiver.Count ?? 0,
            PostesCrees = plan?.PostesACreer.Count ?? 0,
            PostesModifies = plan?.PostesAModifier.Count ?? 0,
            PostesDesactives = plan?.PostesADesactiver.Count ?? 0
        };
}
