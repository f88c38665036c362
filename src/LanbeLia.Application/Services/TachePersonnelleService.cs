/*
 * Manages personal tasks owned by job posts, scoped to the session's active post. Every public
 * call except the overdue count first builds a ContexteLecture snapshot: the active post, all
 * posts, an organisation tree and the super-admin flag. Reads filter tasks through PolitiqueAcces
 * read rules. Writes go through ModifierAsync, which loads the context, fetches the task, checks
 * modify rights, applies the change, persists it and maps it back to a DTO. Timestamps come from
 * the injected TimeProvider.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Taches;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;
using LanbeLia.Domain.Securite;
using LanbeLia.Domain.Taches;

namespace LanbeLia.Application.Services;

public sealed class TachePersonnelleService : ITachePersonnelleService
{
    private readonly ITachePersonnelleRepository _taches;
    private readonly IPosteEmploiRepository _postes;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly ISessionUtilisateur _session;
    private readonly TimeProvider _horloge;

    public TachePersonnelleService(
        ITachePersonnelleRepository taches,
        IPosteEmploiRepository postes,
        IStructureOrganisationnelleRepository structures,
        ISessionUtilisateur session,
        TimeProvider horloge)
    {
        _taches = taches;
        _postes = postes;
        _structures = structures;
        _session = session;
        _horloge = horloge;
    }

    /// <summary>
    /// UTC instant used for creation and status or step change timestamps.
    /// </summary>
    private DateTime MaintenantUtc => _horloge.GetUtcNow().UtcDateTime;
    /// <summary>
    /// Local calendar date, used for due-date and overdue comparisons, so "today" follows the
    /// clock's local time zone rather than UTC.
    /// </summary>
    private DateOnly AujourdHui => DateOnly.FromDateTime(_horloge.GetLocalNow().DateTime);

    public async Task<IReadOnlyList<TachePersonnelleDto>> ListVisiblesAsync(
        FiltreTachesRequest filtre, CancellationToken cancellationToken = default)
    {
        var contexte = await ChargerContexteAsync(cancellationToken);
        // With subordinates included, the targets are every post the reader may read under
        // PolitiqueAcces. Otherwise only the reader's own post is queried.
        var postesCibles = filtre.InclureSubordonnes
            ? contexte.PostesVisibles().Select(p => p.Id).ToList()
            : [contexte.Lecteur.Id];

        // A blank status means no status filter; any other value goes through
        // TacheMapper.ParseStatut.
        var statut = string.IsNullOrWhiteSpace(filtre.Statut)
            ? (StatutTache?)null
            : TacheMapper.ParseStatut(filtre.Statut);

        var brutes = await _taches.ListByPostesAsync(postesCibles, cancellationToken);

        // Filtering and sorting run in memory after the repository fetch. The order is open tasks
        // before closed ones, higher priority first, then earliest due date, then oldest creation.
        // A task with no due date sorts as DateOnly.MaxValue, so it comes after every dated task
        // of the same priority.
        return brutes
            .Where(t => filtre.InclureCloturees || !TacheRules.EstCloturee(t.Statut))
            .Where(t => statut is null || t.Statut == statut)
            .Where(t => CorrespondTexte(t, filtre.Texte))
            .OrderBy(t => TacheRules.EstCloturee(t.Statut))
            .ThenByDescending(t => t.Priorite)
            .ThenBy(t => t.DateEcheance ?? DateOnly.MaxValue)
            .ThenBy(t => t.DateCreation)
            .Select(t => VersDto(t, contexte))
            .ToList();
    }

    public async Task<TachePersonnelleDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The task is fetched before the context, so an unknown id returns null without needing an
        // active post.
        var tache = await _taches.GetByIdAsync(id, cancellationToken);
        if (tache is null) return null;

        var contexte = await ChargerContexteAsync(cancellationToken);
        // An unreadable task also yields null, so callers cannot tell "hidden" from "missing".
        return contexte.PeutLire(tache) ? VersDto(tache, contexte) : null;
    }

    public async Task<TachePersonnelleDto> CreateAsync(CreateTacheRequest request, CancellationToken cancellationToken = default)
    {
        var contexte = await ChargerContexteAsync(cancellationToken);
        // A new task always belongs to the reader's post and starts in AFaire, whatever the
        // request says about owner or status.
        var tache = new TachePersonnelle
        {
            PosteProprietaireId = contexte.Lecteur.Id,
            Titre = TacheRules.ValiderTitre(request.Titre),
            Description = Normaliser(request.Description),
            DonneurOrdre = Normaliser(request.DonneurOrdre),
            Reference = Normaliser(request.Reference),
            Priorite = TacheMapper.ParsePriorite(request.Priorite),
            Statut = StatutTache.AFaire,
            DateCreation = MaintenantUtc,
            DateEcheance = request.DateEcheance
        };

        // Blank step labels are skipped; the others are added in request order.
        foreach (var libelle in request.Etapes.Where(x => !string.IsNullOrWhiteSpace(x)))
            TacheRules.AjouterEtape(tache, libelle);

        await _taches.AddAsync(tache, cancellationToken);
        return VersDto(tache, contexte);
    }

    public Task<TachePersonnelleDto> UpdateAsync(Guid id, UpdateTacheRequest request, CancellationToken cancellationToken = default)
        => ModifierAsync(id, tache =>
        {
            tache.Titre = TacheRules.ValiderTitre(request.Titre);
            tache.Description = Normaliser(request.Description);
            tache.DonneurOrdre = Normaliser(request.DonneurOrdre);
            tache.Reference = Normaliser(request.Reference);
            tache.Priorite = TacheMapper.ParsePriorite(request.Priorite);
            tache.DateEcheance = request.DateEcheance;
            TacheRules.ChangerStatut(tache, TacheMapper.ParseStatut(request.Statut), MaintenantUtc);
        }, cancellationToken);

    public Task<TachePersonnelleDto> ChangerStatutAsync(Guid id, string statut, CancellationToken cancellationToken = default)
        => ModifierAsync(id, tache => TacheRules.ChangerStatut(tache, TacheMapper.ParseStatut(statut), MaintenantUtc), cancellationToken);

    public Task<TachePersonnelleDto> AjouterEtapeAsync(Guid tacheId, string libelle, CancellationToken cancellationToken = default)
        => ModifierAsync(tacheId, tache => TacheRules.AjouterEtape(tache, libelle), cancellationToken);

    public Task<TachePersonnelleDto> MarquerEtapeAsync(Guid tacheId, Guid etapeId, bool estFaite, CancellationToken cancellationToken = default)
        => ModifierAsync(tacheId, tache => TacheRules.MarquerEtape(TrouverEtape(tache, etapeId), estFaite, MaintenantUtc), cancellationToken);

    public Task<TachePersonnelleDto> SupprimerEtapeAsync(Guid tacheId, Guid etapeId, CancellationToken cancellationToken = default)
        => ModifierAsync(tacheId, tache => tache.Etapes.Remove(TrouverEtape(tache, etapeId)), cancellationToken);

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The context is loaded first, so a session without an active post fails before the task
        // lookup.
        var contexte = await ChargerContexteAsync(cancellationToken);
        var cible = await _taches.GetByIdAsync(id, cancellationToken)
                    ?? throw new DomainException("Tâche introuvable.");
        // Rights are checked before the repository delete, so a read-only task is never removed.
        EnsurePeutModifier(contexte, cible);
        await _taches.DeleteAsync(id, cancellationToken);
    }

    public async Task<int> CompterEnRetardAsync(CancellationToken cancellationToken = default)
    {
        // Without an active post this returns 0 instead of throwing like the other methods.
        if (_session.PosteId is not { } posteActif) return 0;

        // Only the active post's own tasks are counted, never subordinates'.
        var taches = await _taches.ListByPostesAsync([posteActif], cancellationToken);
        return taches.Count(t => TacheRules.EstEnRetard(t, AujourdHui));
    }

    private async Task<TachePersonnelleDto> ModifierAsync(
        Guid id, Action<TachePersonnelle> modification, CancellationToken cancellationToken)
    {
        var contexte = await ChargerContexteAsync(cancellationToken);
        var tache = await _taches.GetByIdAsync(id, cancellationToken)
                    ?? throw new DomainException("Tâche introuvable.");
        // The modification delegate runs only after this check passes. If the delegate throws, for
        // example on an unknown step, UpdateAsync is not reached.
        EnsurePeutModifier(contexte, tache);

        modification(tache);
        await _taches.UpdateAsync(tache, cancellationToken);
        return VersDto(tache, contexte);
    }

    private static void EnsurePeutModifier(ContexteLecture contexte, TachePersonnelle tache)
    {
        // The modify rule depends only on the reader and the task; the super-admin flag and the
        // tree are not consulted here.
        if (!PolitiqueAcces.PeutModifierTache(contexte.Lecteur, tache))
            throw new DomainException("Lecture seule : cette tâche appartient à un autre poste.");
    }

    private static EtapeTache TrouverEtape(TachePersonnelle tache, Guid etapeId)
        => tache.Etapes.FirstOrDefault(e => e.Id == etapeId)
           ?? throw new DomainException("Étape introuvable.");

    /// <summary>
    /// estLectureSeule uses the same rule as EnsurePeutModifier, so the DTO flag matches what a
    /// write would allow.
    /// </summary>
    private TachePersonnelleDto VersDto(TachePersonnelle tache, ContexteLecture contexte)
        => TacheMapper.ToDto(
            tache,
            contexte.CodePoste(tache.PosteProprietaireId),
            estLectureSeule: !PolitiqueAcces.PeutModifierTache(contexte.Lecteur, tache),
            AujourdHui);

    /// <summary>Poste actif et structure suffisent aux règles récursives du domaine.</summary>
    private async Task<ContexteLecture> ChargerContexteAsync(CancellationToken cancellationToken)
    {
        // Posts and structures are reloaded on every call. The tree is built from (Id, ParentId)
        // pairs so the domain rules can walk the hierarchy.
        if (_session.PosteId is not { } posteId)
            throw new DomainException("Aucun poste actif : choisissez votre poste dans les paramètres.");

        var postes = await _postes.ListAsync(cancellationToken);
        var lecteur = postes.FirstOrDefault(p => p.Id == posteId)
                      ?? throw new DomainException("Le poste actif est introuvable.");

        var structures = await _structures.ListAsync(cancellationToken);
        var arbre = new ArbreOrganisation(structures.Select(s => (s.Id, s.ParentId)));

        return new ContexteLecture(lecteur, postes, arbre, _session.EstSuperAdmin);
    }

    private static bool CorrespondTexte(TachePersonnelle tache, string? texte)
    {
        // A null or blank search matches every task.
        if (string.IsNullOrWhiteSpace(texte)) return true;
        // The search text is trimmed and matched as a case-insensitive substring in the current
        // culture. For example, "  rapport " matches a title "Rapport mensuel", or any step label
        // containing it.
        var recherche = texte.Trim();
        return Contient(tache.Titre, recherche)
               || Contient(tache.Description, recherche)
               || Contient(tache.DonneurOrdre, recherche)
               || Contient(tache.Reference, recherche)
               || tache.Etapes.Any(e => Contient(e.Libelle, recherche));
    }

    private static bool Contient(string source, string recherche)
        => source.Contains(recherche, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Null becomes "" and surrounding whitespace is removed: "  Note  " gives "Note".
    /// </summary>
    private static string Normaliser(string? value) => value?.Trim() ?? string.Empty;

    /// <summary>
    /// Immutable per-call snapshot shared by the read, visibility and mapping helpers of a single
    /// request.
    /// </summary>
    private sealed record ContexteLecture(
        PosteEmploi Lecteur,
        IReadOnlyList<PosteEmploi> Postes,
        ArbreOrganisation Arbre,
        bool EstSuperAdmin)
    {
        public IEnumerable<PosteEmploi> PostesVisibles()
            => Postes.Where(p => PolitiqueAcces.PeutLireTaches(Lecteur, p, Arbre, Array.Empty<Guid>(), EstSuperAdmin));

        public bool PeutLire(TachePersonnelle tache)
        {
            // A task whose owner post is absent from the loaded list is unreadable.
            var proprietaire = Postes.FirstOrDefault(p => p.Id == tache.PosteProprietaireId);
            return proprietaire is not null
                   && PolitiqueAcces.PeutLireTaches(Lecteur, proprietaire, Arbre, Array.Empty<Guid>(), EstSuperAdmin);
        }

        public string CodePoste(Guid posteId)
            => Postes.FirstOrDefault(p => p.Id == posteId)?.Code ?? "?";
    }
}
