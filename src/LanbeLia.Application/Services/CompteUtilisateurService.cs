/*
 * Administers user accounts: it lists them and handles creation, edits, password resets,
 * activation and unlocking. Every operation first builds an administration context from the
 * session, the whole structure tree and every job post keyed by id, and rejects callers who are
 * not administrators. Writes on an existing account go through AppliquerAsync: look up the
 * account, check it against the actor's perimeter, run a synchronous change, save it, then map it
 * to a DTO. Perimeter and level checks use the post the account holds and its structure, not the
 * account alone.
 */
using System.Security.Cryptography;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Comptes;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Application.Services;

public sealed class CompteUtilisateurService : ICompteUtilisateurService
{
    private readonly ICompteUtilisateurRepository _comptes;
    private readonly IPosteEmploiRepository _postes;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly ISessionUtilisateur _session;
    private readonly IGradeService _grades;
    private readonly TimeProvider _horloge;
    private readonly OptionsSecurite _options;

    public CompteUtilisateurService(
        ICompteUtilisateurRepository comptes,
        IPosteEmploiRepository postes,
        IStructureOrganisationnelleRepository structures,
        ISessionUtilisateur session,
        IGradeService grades,
        TimeProvider horloge,
        OptionsSecurite options)
    {
        _comptes = comptes;
        _postes = postes;
        _structures = structures;
        _session = session;
        _grades = grades;
        _horloge = horloge;
        _options = options;
    }

    /// <summary>
    /// Each read asks the time provider again, so one operation can use slightly different
    /// instants, for example DateCreation and the value passed to ToDto.
    /// </summary>
    private DateTime MaintenantUtc => _horloge.GetUtcNow().UtcDateTime;

    // ------------------------------------------------------------------
    // Lecture
    // ------------------------------------------------------------------

    public async Task<IReadOnlyList<CompteUtilisateurDto>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        // The context is loaded before any account is read, so a non-administrator is rejected
        // without touching the repository. Accounts outside the perimeter are dropped silently
        // rather than raising an error.
        var contexte = await ChargerContexteAsync(cancellationToken);
        var comptes = await _comptes.ListAsync(cancellationToken);

        return comptes
            .Where(contexte.PeutGerer)
            .OrderBy(c => c.Identifiant)
            .Select(c => CompteMapper.ToDto(c, contexte.Poste(c.PosteEmploiId), MaintenantUtc))
            .ToList();
    }

    // ------------------------------------------------------------------
    // Ecritures
    // ------------------------------------------------------------------

    public async Task<CompteUtilisateurDto> CreerAsync(
        CreerCompteRequest request,
        CancellationToken cancellationToken = default)
    {
        var contexte = await ChargerContexteAsync(cancellationToken);
        var niveau = CompteMapper.ParseNiveau(request.NiveauAdministration);
        // The uniqueness lookup uses the normalized identifier, so the check and the stored value
        // agree.
        var identifiant = RegleCompte.NormaliserIdentifiant(request.Identifiant);

        if (await _comptes.GetByIdentifiantAsync(identifiant, cancellationToken) is not null)
        {
            throw new DomainException($"L'identifiant « {identifiant} » est déjà utilisé.");
        }

        // The password is validated with the identifier before hashing, and before the post and
        // level checks.
        RegleCompte.ValiderMotDePasse(request.MotDePasse, identifiant);

        // This throws if the post is unknown, inactive or outside the actor's perimeter. Its chief
        // flag then feeds the effective level checked below, so a plain level on a
        // head-of-structure post may count as a higher level.
        var poste = contexte.PosteAffectable(request.PosteEmploiId);

        // Créer un administrateur, c'est aussi décider de son périmètre
        PolitiqueComptes.EnsureChangementNiveau(
            contexte.Acteur,
            ancienAttribue: NiveauAdministration.Aucun,
            nouveauAttribue: niveau,
            ancienEffectif: NiveauAdministration.Aucun,
            nouveauEffectif: PolitiqueComptes.NiveauEffectif(niveau, poste.EstChefStructure));

        // New accounts are flagged to change their password and hashed with the configured PBKDF2
        // iteration count.
        var compte = new CompteUtilisateur
        {
            Identifiant = identifiant,
            NomAffiche = CompteMapper.NormaliserTexte(request.NomAffiche, 128),
            Grade = await _grades.NormaliserOuRejeterAsync(request.Grade, cancellationToken),
            HashMotDePasse = MotDePasseHasher.Hacher(request.MotDePasse, _options.IterationsPbkdf2),
            PosteEmploiId = poste.Id,
            NiveauAdministration = niveau,
            Accreditations = CompteMapper.ParseAccreditations(request.Accreditations),
            DoitChangerMotDePasse = true,
            DateCreation = MaintenantUtc
        };

        // The account is saved first and only then mapped, using the post already loaded.
        await _comptes.AddAsync(compte, cancellationToken);
        return CompteMapper.ToDto(compte, poste, MaintenantUtc);
    }

    public async Task<CompteUtilisateurDto> ModifierAsync(
        Guid compteId,
        ModifierCompteRequest request,
        CancellationToken cancellationToken = default)
    {
        // Grade normalization is awaited here because the change passed to AppliquerAsync is a
        // synchronous Action and cannot await. An invalid grade fails before the context is even
        // loaded.
        var grade = await _grades.NormaliserOuRejeterAsync(request.Grade, cancellationToken);

        return await AppliquerAsync(compteId, (compte, contexte) =>
        {
            var niveauDemande = CompteMapper.ParseNiveau(request.NiveauAdministration);
            var posteActuel = contexte.Poste(compte.PosteEmploiId);
            // An unchanged post is kept without the perimeter check only while it exists and is
            // active. If the same id points to a disabled or unknown post, PosteAffectable runs
            // and throws, so the account must be moved first.
            var posteDemande = request.PosteEmploiId == compte.PosteEmploiId && posteActuel is { EstActif: true }
                ? posteActuel
                : contexte.PosteAffectable(request.PosteEmploiId);

            var nouveauNiveauEffectif = PolitiqueComptes.NiveauEffectif(niveauDemande, posteDemande.EstChefStructure);
            // A change counts as a rights change if any of three values differs: the assigned
            // level, the effective level or the post. Example: same level, but a move from a plain
            // post to a chief post can raise the effective level, and it is then checked.
            var niveauModifie = niveauDemande != compte.NiveauAdministration
                || nouveauNiveauEffectif != RegleCompte.NiveauEffectif(compte, posteActuel)
                || posteDemande.Id != compte.PosteEmploiId;

            if (niveauModifie)
            {
                // The self-edit ban applies only to rights or post changes. Name, grade and
                // accreditations stay editable on one's own account.
                EnsurePasSoiMeme(compte, "modifier votre propre poste ou vos propres droits");

                PolitiqueComptes.EnsureChangementNiveau(
                    contexte.Acteur,
                    compte.NiveauAdministration,
                    niveauDemande,
                    RegleCompte.NiveauEffectif(compte, posteActuel),
                    nouveauNiveauEffectif);
            }

            // All checks above run before these assignments, so a rejected request leaves the
            // entity unchanged.
            compte.PosteEmploiId = posteDemande.Id;
            compte.NiveauAdministration = niveauDemande;
            compte.NomAffiche = CompteMapper.NormaliserTexte(request.NomAffiche, 128);
            compte.Grade = grade;
            compte.Accreditations = CompteMapper.ParseAccreditations(request.Accreditations);
        }, cancellationToken);
    }

    public Task<CompteUtilisateurDto> ReinitialiserMotDePasseAsync(
        Guid compteId,
        string motDePasseTemporaire,
        CancellationToken cancellationToken = default)
        => AppliquerAsync(compteId, (compte, _) =>
        {
            // The password is validated before anything is assigned. A reset also clears the
            // failure counter and the lock, and forces a new password.
            RegleCompte.ValiderMotDePasse(motDePasseTemporaire, compte.Identifiant);

            compte.HashMotDePasse = MotDePasseHasher.Hacher(motDePasseTemporaire, _options.IterationsPbkdf2);
            compte.DoitChangerMotDePasse = true;
            compte.EchecsConsecutifs = 0;
            compte.VerrouilleJusqua = null;
        }, cancellationToken);

    public Task<CompteUtilisateurDto> DefinirActifAsync(
        Guid compteId,
        bool estActif,
        CancellationToken cancellationToken = default)
        => AppliquerAsync(compteId, (compte, contexte) =>
        {
            // Only deactivation is gated. Reactivation needs just the perimeter check done in
            // AppliquerAsync.
            if (!estActif)
            {
                EnsurePasSoiMeme(compte, "désactiver votre propre compte");

                var niveauEffectif = RegleCompte.NiveauEffectif(compte, contexte.Poste(compte.PosteEmploiId));
                // The level compared here is the effective level, which comes from both the
                // account and its current post.
                if (niveauEffectif == NiveauAdministration.SuperAdmin)
                {
                    throw new DomainException("Le compte du super-administrateur ne peut pas être désactivé.");
                }

                // Deactivation is checked as a drop of the effective level to Aucun, with the
                // assigned level unchanged. The actor must therefore be allowed to remove the
                // power the account holds.
                PolitiqueComptes.EnsureChangementNiveau(
                    contexte.Acteur,
                    compte.NiveauAdministration,
                    compte.NiveauAdministration,
                    niveauEffectif,
                    NiveauAdministration.Aucun);
            }

            compte.EstActif = estActif;
        }, cancellationToken);

    public Task<CompteUtilisateurDto> DeverrouillerAsync(
        Guid compteId,
        CancellationToken cancellationToken = default)
        => AppliquerAsync(compteId, (compte, _) =>
        {
            // Unlocking resets the failure counter and the lock date but keeps the password and
            // the change flag.
            compte.EchecsConsecutifs = 0;
            compte.VerrouilleJusqua = null;
        }, cancellationToken);

    // ------------------------------------------------------------------
    // Plomberie commune
    // ------------------------------------------------------------------

    private async Task<CompteUtilisateurDto> AppliquerAsync(
        Guid compteId,
        Action<CompteUtilisateur, ContexteAdministration> modification,
        CancellationToken cancellationToken)
    {
        var contexte = await ChargerContexteAsync(cancellationToken);

        var compte = await _comptes.GetByIdAsync(compteId, cancellationToken);
        // A missing account and one outside the perimeter give the same message, so the caller
        // cannot tell them apart.
        if (compte is null || !contexte.PeutGerer(compte))
        {
            throw new DomainException("Compte introuvable ou hors de votre périmètre d'administration.");
        }

        modification(compte, contexte);
        // A DomainException thrown by the change escapes before UpdateAsync, so nothing is saved.
        await _comptes.UpdateAsync(compte, cancellationToken);

        // The post is looked up again by the possibly new PosteEmploiId. The dictionary holds
        // every post, so a moved account maps with its new post.
        return CompteMapper.ToDto(compte, contexte.Poste(compte.PosteEmploiId), MaintenantUtc);
    }

    private async Task<ContexteAdministration> ChargerContexteAsync(CancellationToken cancellationToken)
    {
        // Both conditions are required: the administrator flag and a session account id, which is
        // bound to compteId.
        if (!_session.EstAdministrateur || _session.CompteId is not { } compteId)
        {
            throw new DomainException("Réservé aux administrateurs des comptes.");
        }

        var structures = await _structures.ListAsync(cancellationToken);
        // The tree is rebuilt on every call from the (Id, ParentId) pair of every structure.
        var arbre = new ArbreOrganisation(structures.Select(s => (s.Id, s.ParentId)));

        // On travaille toujours sur les postes, jamais sur les individus
        var postes = (await _postes.ListAsync(cancellationToken)).ToDictionary(p => p.Id);

        // The actor carries the session's level and structure. The perimeter checks compare these
        // with the target's post.
        var acteur = new ActeurComptes(compteId, _session.Niveau, _session.StructureId);

        return new ContexteAdministration(acteur, arbre, postes);
    }

    private void EnsurePasSoiMeme(CompteUtilisateur compte, string action)
    {
        // The account id is compared with the session's nullable id. A null session id never
        // matches, but ChargerContexteAsync has already required one.
        if (compte.Id == _session.CompteId)
        {
            throw new DomainException($"Vous ne pouvez pas {action}.");
        }
    }

    // ------------------------------------------------------------------
    // Decisions de gestion - toujours rapportees au POSTE de l'administre
    // ------------------------------------------------------------------

    private sealed record ContexteAdministration(
        ActeurComptes Acteur,
        ArbreOrganisation Arbre,
        IReadOnlyDictionary<Guid, PosteEmploi> Postes)
    {
        /// <summary>
        /// Returns null for an unknown id instead of throwing. Callers decide whether that is an
        /// error.
        /// </summary>
        public PosteEmploi? Poste(Guid posteId) => Postes.GetValueOrDefault(posteId);

        /// <summary>
        /// Vrai si l'acteur peut gerer le compte. Les comptes sans poste
        /// ne sont atteignables que par le super-administrateur ou par leur titulaire.
        /// </summary>
        public bool PeutGerer(CompteUtilisateur compte)
        {
            // Null means the account's post id is not among the loaded posts.
            var poste = Poste(compte.PosteEmploiId);
            if (poste is null)
            {
                return Acteur.Niveau == NiveauAdministration.SuperAdmin
                    || compte.Id == Acteur.CompteId;
            }

            // The target is described by its effective level and its post's structure, which
            // PolitiqueComptes checks against the actor and the tree.
            var cible = new CibleCompte(
                compte.Id,
                RegleCompte.NiveauEffectif(compte, poste),
                poste.StructureId);

            return PolitiqueComptes.PeutGerer(Acteur, cible, Arbre);
        }

        /// <summary>
        /// Poste auquel un compte peut etre affecte : il doit etre actif et
        /// relever du perimetre de l'acteur.
        /// </summary>
        public PosteEmploi PosteAffectable(Guid posteId)
        {
            // The checks run in this order: existence, then active state, then perimeter. A
            // disabled post is reported as disabled even when it is also outside the perimeter.
            var poste = Poste(posteId)
                ?? throw new DomainException("Poste d'emploi introuvable.");

            if (!poste.EstActif)
            {
                throw new DomainException("Ce poste d'emploi est désactivé.");
            }

            if (!PolitiqueComptes.PeutAffecterPoste(Acteur, poste.StructureId, Arbre))
            {
                throw new DomainException("Ce poste est hors de votre périmètre d'administration.");
            }

            return poste;
        }
    }
}
