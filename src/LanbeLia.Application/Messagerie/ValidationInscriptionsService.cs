/*
 * Lets administrators review account registrations and manage existing accounts against a remote
 * directory. Two list methods read fiches and turn the ones in scope into InscriptionDto rows.
 * Each action first goes through ChargerDansPerimetreAsync, which checks the rights and scope of
 * the current session. The actions are validate, reject, deactivate, grant admin and revoke admin.
 * Every action that changes the remote directory ends with _annuaire.SynchroniserAsync so the
 * local messaging directory picks up the change. Roles are plain strings that are compared with ==
 * and sent as-is to DefinirRoleAsync.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Périmètres : super-administrateur ⇒ tous les comptes ;  administrateur
/// ⇒ comptes des postes situés dans le sous-arbre de SON poste (strictement pour les autres administrateurs).
/// Action « hors périmètre » refusée.
/// </summary>
public sealed class ValidationInscriptionsService : IValidationInscriptionsService
{
    /// <summary>
    /// Role levels as stored in FicheAnnuaire.NiveauAdministration. Comparison is exact and
    /// case-sensitive, so any other spelling counts as neither level.
    /// </summary>
    private const string Aucun = "Aucun";
    private const string AdminComptes = "AdminComptes";
    private const string SuperAdmin = "SuperAdmin";

    private readonly ISessionUtilisateur _session;
    private readonly ContexteMessagerie _contexte;
    private readonly IAdministrationAnnuaireDistant _administration;
    private readonly IAnnuaireDistant _annuaireDistant;
    private readonly IAnnuaireMessagerieService _annuaire;
    private readonly ICryptoMessagerie _crypto;
    private readonly IPropositionsOrganigrammeDistant _propositions;

    public ValidationInscriptionsService(
        ISessionUtilisateur session,
        ContexteMessagerie contexte,
        IAdministrationAnnuaireDistant administration,
        IAnnuaireDistant annuaireDistant,
        IAnnuaireMessagerieService annuaire,
        ICryptoMessagerie crypto,
        IPropositionsOrganigrammeDistant propositions)
    {
        _session = session;
        _contexte = contexte;
        _administration = administration;
        _annuaireDistant = annuaireDistant;
        _annuaire = annuaire;
        _crypto = crypto;
        _propositions = propositions;
    }

    /// <summary>
    /// Pending registrations are matched only against propositions with status "EnAttente".
    /// Accounts outside the caller's scope are removed later in VersDtoAsync.
    /// </summary>
    public async Task<IReadOnlyList<InscriptionDto>> ListerEnAttenteAsync(CancellationToken cancellationToken = default)
    {
        ExigerAdministrateur();
        IReadOnlyList<FicheAnnuaire> fiches =
            await _administration.ListerInscriptionsAsync(cancellationToken).ConfigureAwait(false);
        var propositions = await _propositions
            .ListerPropositionsAsync("EnAttente", cancellationToken)
            .ConfigureAwait(false);
        return await VersDtoAsync(fiches, propositions, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<InscriptionDto>> ListerActifsAsync(CancellationToken cancellationToken = default)
    {
        ExigerAdministrateur();
        IReadOnlyList<FicheAnnuaire> annuaire =
            await _annuaireDistant.ListerAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        // Keeps active accounts only and drops the caller's own account.
        IEnumerable<FicheAnnuaire> actifs = annuaire.Where(f => f.EstActif && f.UtilisateurId != _contexte.UtilisateurId);
        // No propositions are passed here. For a non-super-administrator, an active account whose
        // poste is missing from the local organisation therefore fails DansPerimetre and is
        // hidden.
        return await VersDtoAsync(actifs, Array.Empty<PropositionOrganigrammeDto>(), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Order matters: the proposition's intitule is fixed first, then the account is activated,
    /// then a role may be granted, then sync runs. A blank or null intituleAjuste keeps the
    /// proposition's own intitule; otherwise the value is trimmed.
    /// </summary>
    public async Task ValiderAsync(string utilisateurId, string? intituleAjuste = null, CancellationToken cancellationToken = default)
    {
        var (fiche, organisation, proposition) =
            await ChargerDansPerimetreAsync(utilisateurId, cancellationToken).ConfigureAwait(false);

        // 1. figer l'intitulé d'après l'arrêté (avant d'activer les droits)
        if (proposition != null)
        {
            await _propositions.MettreAJourPropositionAsync(
                    proposition.Id, "Validee",
                    string.IsNullOrWhiteSpace(intituleAjuste) ? proposition.Intitule : intituleAjuste.Trim(),
                    AuteurId(), cancellationToken)
                .ConfigureAwait(false);
        }

        // 2. activer le compte
        await _administration.DefinirActifAsync(utilisateurId, actif: true, cancellationToken).ConfigureAwait(false);

        // 3. poste connu + chef de structure + sans rôle ⇒ AdminComptes (jamais SuperAdmin)
        if (fiche.NiveauAdministration == Aucun
            && organisation.Postes.TryGetValue(fiche.PosteId, out PosteEmploi? poste)
            && poste.EstChefStructure)
        {
            // Applies only to an account that has no role and whose poste is known locally and
            // flagged as structure head. The role check uses the fiche as read before activation.
            // Nothing here ever sets SuperAdmin.
            await _administration.DefinirRoleAsync(utilisateurId, AdminComptes, cancellationToken).ConfigureAwait(false);
        }

        // Syncs after the remote changes so the local directory shows the new status and role.
        await _annuaire.SynchroniserAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Needs a matching proposition. Without one, the method throws before any remote change, so
    /// the account stays as it is.
    /// </summary>
    public async Task RejeterAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        var (_, _, proposition) = await ChargerDansPerimetreAsync(utilisateurId, cancellationToken).ConfigureAwait(false);
        if (proposition is null)
        {
            throw new DomainException("Aucune proposition de poste en attente pour ce compte.");
        }
        // Marks the proposition rejected with no intitule, then deactivates the account.
        await _propositions.MettreAJourPropositionAsync(proposition.Id, "Rejetee", null, AuteurId(), cancellationToken)
            .ConfigureAwait(false);
        await _administration.DefinirActifAsync(utilisateurId, actif: false, cancellationToken).ConfigureAwait(false);
        await _annuaire.SynchroniserAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DesactiverAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        var (fiche, _, _) = await ChargerDansPerimetreAsync(utilisateurId, cancellationToken).ConfigureAwait(false);
        // SuperAdmin accounts are always refused. AdminComptes accounts need a super-administrator
        // caller. Accounts with no role can be deactivated by any administrator whose scope covers
        // them.
        if (fiche.NiveauAdministration == SuperAdmin)
        {
            throw new DomainException("Le compte super-administrateur ne peut pas être désactivé depuis l'application.");
        }
        if (fiche.NiveauAdministration == AdminComptes && !_session.EstSuperAdmin)
        {
            throw new DomainException("Seul le super-administrateur peut désactiver un administrateur.");
        }
        await _administration.DefinirActifAsync(utilisateurId, actif: false, cancellationToken).ConfigureAwait(false);
        await _annuaire.SynchroniserAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task AccorderAdministrationAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        var (fiche, _, _) = await ChargerDansPerimetreAsync(utilisateurId, cancellationToken).ConfigureAwait(false);
        // The account must already be active. Any role other than "Aucun", including SuperAdmin,
        // returns without a change or a sync.
        if (!fiche.EstActif)
        {
            throw new DomainException("Validez d'abord l'inscription de ce compte.");
        }
        if (fiche.NiveauAdministration != Aucun)
        {
            return; // déjà administrateur (idempotent)
        }
        await _administration.DefinirRoleAsync(utilisateurId, AdminComptes, cancellationToken).ConfigureAwait(false);
        await _annuaire.SynchroniserAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task RevoquerAdministrationAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        // Checked before loading, so a plain administrator is refused without any remote read.
        if (!_session.EstSuperAdmin)
        {
            throw new DomainException("Seul le super-administrateur peut révoquer un administrateur.");
        }
        var (fiche, _, _) = await ChargerDansPerimetreAsync(utilisateurId, cancellationToken).ConfigureAwait(false);
        if (fiche.NiveauAdministration != AdminComptes)
        {
            throw new DomainException("Ce compte n'est pas administrateur (le rôle de super-administrateur ne se révoque pas ici).");
        }
        await _administration.DefinirRoleAsync(utilisateurId, Aucun, cancellationToken).ConfigureAwait(false);
        await _annuaire.SynchroniserAsync(cancellationToken).ConfigureAwait(false);
    }

    // --- helpers ------------------------------------------------------------

    /// <summary>Charge le compte et l'organisation, vérifie l'autorité (admin) et le périmètre hiérarchique.</summary>
    private async Task<(FicheAnnuaire Fiche, OrganisationMessagerie Organisation, PropositionOrganigrammeDto? Proposition)> ChargerDansPerimetreAsync(string utilisateurId, CancellationToken cancellationToken)
    {
        // Steps run in this order: admin check, refusal of the caller's own account, remote fiche
        // read (missing fiche throws), organisation load, load of all propositions (null status
        // filter), proposition match, scope check. Any failure throws DomainException before the
        // caller changes anything.
        ExigerAdministrateur();
        if (utilisateurId == _contexte.UtilisateurId)
        {
            throw new DomainException("Vous ne pouvez pas modifier votre propre accès.");
        }
        FicheAnnuaire fiche = await _annuaireDistant.LireFicheAsync(utilisateurId, cancellationToken).ConfigureAwait(false)
            ?? throw new DomainException("Compte introuvable dans l'annuaire en ligne.");
        OrganisationMessagerie organisation = await _contexte.OrganisationAsync(cancellationToken).ConfigureAwait(false);
        var propositions = await _propositions.ListerPropositionsAsync(null, cancellationToken).ConfigureAwait(false);
        PropositionOrganigrammeDto? proposition = TrouverProposition(fiche, propositions);
        if (!DansPerimetre(fiche, organisation, proposition))
        {
            throw new DomainException("Ce compte est hors de votre périmètre (structure non subordonnée).");
        }
        return (fiche, organisation, proposition);
    }

    /// <summary>
    /// Returns true at once for a super-administrator. Returns false if the caller's own poste is
    /// not in the local organisation. If the account's poste is known, an account with no role must
    /// be in the subtree of the caller's structure. An account with any role goes through
    /// EstAncetreStrict instead. If the account's poste is unknown, only a proposition's parent
    /// structure can place it in scope; with no proposition the result is false.
    /// </summary>
    private bool DansPerimetre(FicheAnnuaire fiche, OrganisationMessagerie organisation, PropositionOrganigrammeDto? proposition)
    {
        if (_session.EstSuperAdmin)
        {
            return true;
        }
        if (!organisation.Postes.TryGetValue(_contexte.PosteId, out PosteEmploi? monPoste))
        {
            return false;
        }
        if (organisation.Postes.TryGetValue(fiche.PosteId, out PosteEmploi? posteCompte))
        {
            return fiche.NiveauAdministration == Aucun
                ? organisation.Arbre.EstDansSousArbre(monPoste.StructureId, posteCompte.StructureId)
                : organisation.Arbre.EstAncetreStrict(monPoste.StructureId, posteCompte.StructureId);
        }
        // proposition d'un poste distant absent de MON PC : périmètre sur la structure parente
        return proposition is not null
            && organisation.Arbre.EstDansSousArbre(monPoste.StructureId, proposition.StructureParentId);
    }

    /// <summary>
    /// Loads the organisation once for all fiches. Rows come out ordered by MajLe, oldest request
    /// first. Fiches out of scope are dropped silently, so the result may be shorter than the input
    /// or empty.
    /// </summary>
    private async Task<IReadOnlyList<InscriptionDto>> VersDtoAsync(
        IEnumerable<FicheAnnuaire> fiches,
        IReadOnlyList<PropositionOrganigrammeDto> propositions,
        CancellationToken cancellationToken)
    {
        OrganisationMessagerie organisation = await _contexte.OrganisationAsync(cancellationToken).ConfigureAwait(false);
        var resultat = new List<InscriptionDto>();
        foreach (FicheAnnuaire fiche in fiches.OrderBy(x => x.MajLe))
        {
            PropositionOrganigrammeDto? proposition =
                TrouverProposition(fiche, propositions);
            if (!DansPerimetre(fiche, organisation, proposition))
            {
                continue; // hors de mon périmètre : invisible
            }
            organisation.Postes.TryGetValue(fiche.PosteId, out PosteEmploi? poste);
            // Structure comes from the local poste when known, otherwise from the proposition's
            // parent. It is null when neither exists.
            Guid? structureId = poste?.StructureId ?? proposition?.StructureParentId;
            // Sigle precedence is: sigle of the local poste, then the proposition's parent sigle,
            // then the structure found by structureId, then "?". With no poste and no proposition,
            // structureId is null and the result is "?".
            string sigle = poste is not null
                ? organisation.SigleDe(poste.Id)
                : proposition?.StructureParentSigle
                  ?? (structureId is not null && organisation.Structures.TryGetValue(structureId.Value, out var structure) ? structure.Sigle : "?");
            // The intitule prefers the proposition over the local poste, so a validated or
            // adjusted title is shown. Empreinte is computed only when the fiche has keys.
            // PosteConnu and EstChefDeStructure reflect only the local organisation.
            resultat.Add(new InscriptionDto
            {
                UtilisateurId = fiche.UtilisateurId,
                NomAffiche = fiche.NomAffiche,
                Grade = fiche.Grade,
                PosteCode = poste?.Code ?? "(poste proposé)",
                PosteIntitule = proposition?.Intitule ?? poste?.Intitule ?? "Poste absent de l'organigramme de ce PC",
                StructureSigle = sigle,
                StructureId = structureId,
                PropositionId = proposition?.Id,
                PosteId = fiche.PosteId,
                DateDemande = fiche.MajLe.UtcDateTime,
                EstActive = fiche.EstActif,
                Empreinte = fiche.Cles is null ? null : _crypto.Empreinte(fiche.Cles),
                PosteConnu = poste is not null,
                NiveauAdministration = fiche.NiveauAdministration,
                EstChefDeStructure = poste?.EstChefStructure ?? false
            });
        }
        return resultat;
    }

    /// <summary>
    /// The first pass takes the first proposition in list order that has the same PosteId or an
    /// exactly equal AuteurId. Only if none matches does a case-insensitive author match run. For
    /// example, AuteurId "ABC" matches user "abc" only in the second pass. Returns null when
    /// nothing matches.
    /// </summary>
    private static PropositionOrganigrammeDto? TrouverProposition(
        FicheAnnuaire fiche,
        IReadOnlyList<PropositionOrganigrammeDto> propositions)
        => propositions.FirstOrDefault(p => p.PosteId == fiche.PosteId
                                            || string.Equals(p.AuteurId, fiche.UtilisateurId, StringComparison.Ordinal))
           ?? propositions.FirstOrDefault(p => string.Equals(p.AuteurId, fiche.UtilisateurId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The author is the context user id, else the session CompteId formatted with "N". If neither
    /// is set, it throws.
    /// </summary>
    private string AuteurId()
        => _contexte.UtilisateurId ?? _session.CompteId?.ToString("N")
           ?? throw new DomainException("Identité administrateur introuvable.");

    /// <summary>
    /// Gate on the session flag. It runs first in both list methods and in
    /// ChargerDansPerimetreAsync, so every public entry point is covered.
    /// </summary>
    private void ExigerAdministrateur()
    {
        if (!_session.EstAdministrateur)
        {
            throw new DomainException("Réservé aux administrateurs.");
        }
    }
}
