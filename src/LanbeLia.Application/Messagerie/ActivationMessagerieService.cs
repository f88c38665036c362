/*
 * Sets up, restores and reseals the secure-messaging key ring for the account held in the
 * messaging context. Activation and restoration follow the same path. Each verifies the password
 * against the stored hash and refuses if a local ring already exists. Each then derives secrets
 * from the password, login and derivation context, connects remotely, and passes the private keys
 * and recovery key to PublierEtEnregistrerAsync, which saves the protected local ring before
 * touching the directory. Activation generates fresh keys, a recovery key and a new sealed vault
 * to deposit, while restoration opens the existing remote vault and deposits nothing. Resealing
 * reuses the unlocked ring and the stored recovery key to seal the vault again under a new
 * password.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Activation, restauration et rescellement du trousseau de la messagerie sécurisée :
/// activer sur un compte neuf, restaurer sur un nouveau poste avec la clé de secours,
/// resceller le coffre après un changement de mot de passe.
/// </summary>
public sealed class ActivationMessagerieService : IActivationMessagerieService
{
    /// <summary>
    /// Supplies the account id, directory user id, display name, grade, protection usage and the
    /// unlocked private ring used by every operation here.
    /// </summary>
    private readonly ContexteMessagerie _contexte;
    private readonly IMessagerieRepository _depot;
    private readonly IAnnuaireDistant _annuaire;
    private readonly ICompteUtilisateurRepository _comptes;
    private readonly ICryptoMessagerie _crypto;
    private readonly ICoffreCles _coffre;
    private readonly IProtectionLocale _protection;
    private readonly IIdentiteMessagerie _identite;
    private readonly IConnexionDistante _connexion;
    private readonly TimeProvider _horloge;

    public ActivationMessagerieService(
        ContexteMessagerie contexte, IMessagerieRepository depot, IAnnuaireDistant annuaire,
        ICompteUtilisateurRepository comptes, ICryptoMessagerie crypto, ICoffreCles coffre,
        IProtectionLocale protection, IIdentiteMessagerie identite, IConnexionDistante connexion,
        TimeProvider horloge)
    {
        _contexte = contexte;
        _depot = depot;
        _annuaire = annuaire;
        _comptes = comptes;
        _crypto = crypto;
        _coffre = coffre;
        _protection = protection;
        _identite = identite;
        _connexion = connexion;
        _horloge = horloge;
    }

    /// <summary>
    /// Activation is judged only by a ring stored locally for this account, so a remote vault alone
    /// does not count as activated.
    /// </summary>
    public async Task<bool> EstActiveeAsync(CancellationToken cancellationToken = default)
        => await _depot.GetTrousseauAsync(_contexte.CompteId, cancellationToken) is not null;

    public async Task<bool> ExisteCoffreDistantAsync(CancellationToken cancellationToken = default)
    {
        // Sans identité distante connue, pas de coffre à chercher.
        if (_identite.UtilisateurIdCourant is null) return false;
        // Both the sealed remote vault and a published directory entry carrying keys must exist;
        // if either is missing the result is false.
        if (await _annuaire.LireCoffreAsync(_contexte.UtilisateurId, cancellationToken) is null) return false;
        var fiche = await _annuaire.LireFicheAsync(_contexte.UtilisateurId, cancellationToken);
        return fiche?.Cles is not null;
    }

    public async Task<ActivationMessagerieDto> ActiverAsync(string motDePasse, CancellationToken cancellationToken = default)
    {
        var compte = await VerifierMotDePasseAsync(motDePasse, cancellationToken);
        await ExigerNonActiveeAsync(cancellationToken);

        // Derived with the default iterations; both the remote password and the vault key for
        // sealing come from this one derivation.
        var secrets = _coffre.Deriver(motDePasse, compte.Identifiant, _identite.ContexteDerivation);
        // A remote session is created only here, on a brand-new activation; restoration connects
        // with creerSiAbsent false.
        await _connexion.ConnecterAsync(compte.Id, compte.Identifiant, secrets.MotDePasseDistant, creerSiAbsent: true, cancellationToken);

        // Un compte possédant déjà des clés distantes ne se réinitialise pas : on restaure.
        if (await ExisteCoffreDistantAsync(cancellationToken))
        {
            throw new DomainException(
                "Ce compte possède déjà des clés : saisissez votre clé de secours pour les restaurer sur ce poste.");
        }

        var trousseau = _crypto.GenererTrousseau();
        var secours = _coffre.GenererCleSecours();
        // The vault takes both the password-derived key and the recovery key bytes and is bound to
        // the directory user id; restoration passes the same three values to Ouvrir.
        var coffre = _coffre.Sceller(trousseau.Prive, secrets.CleCoffre, secours.Octets, _contexte.UtilisateurId);
        await PublierEtEnregistrerAsync(compte, trousseau.Prive, trousseau.Publiques, secours.Octets, coffre, cancellationToken);

        // The recovery text is returned only here, for printing; restoration and resealing never
        // return it again.
        return new ActivationMessagerieDto
        {
            Empreinte = _crypto.Empreinte(trousseau.Publiques),
            CleSecoursAImprimer = secours.Texte
        };
    }

    public async Task<ActivationMessagerieDto> RestaurerAsync(string motDePasse, string cleSecours, CancellationToken cancellationToken = default)
    {
        var compte = await VerifierMotDePasseAsync(motDePasse, cancellationToken);
        await ExigerNonActiveeAsync(cancellationToken);

        byte[] secours;
        try
        {
            // A malformed recovery key raises FormatException, which is turned into a domain error
            // that keeps the same message.
            secours = _coffre.LireCleSecours(cleSecours);
        }
        catch (FormatException ex)
        {
            throw new DomainException(ex.Message);
        }

        // Only MotDePasseDistant is used from these secrets; the vault key is derived again below
        // with the vault's own iteration count.
        var secrets = _coffre.Deriver(motDePasse, compte.Identifiant, _identite.ContexteDerivation);
        await _connexion.ConnecterAsync(compte.Id, compte.Identifiant, secrets.MotDePasseDistant, creerSiAbsent: false, cancellationToken);

        var coffre = await _annuaire.LireCoffreAsync(_contexte.UtilisateurId, cancellationToken)
            ?? throw new DomainException("Aucune sauvegarde de clés n'existe pour ce compte : activez la messagerie.");

        // Re-dérivation aux itérations précisées par le coffre lui-même.
        var secretsScelles = _coffre.Deriver(motDePasse, compte.Identifiant, _identite.ContexteDerivation, coffre.IterationsDerivation);
        TrousseauPrive prive;
        try
        {
            // A cryptographic failure while opening is reported as a wrong recovery key rather
            // than surfacing the low-level exception.
            prive = _coffre.Ouvrir(coffre, secretsScelles.CleCoffre, secours, _contexte.UtilisateurId);
        }
        catch (EchecCryptographiqueException)
        {
            throw new DomainException("Clé de secours incorrecte pour ce compte.");
        }

        // Public keys are recomputed from the opened private ring, so the published entry and the
        // fingerprint match the restored keys.
        var publiques = _crypto.ClesPubliquesDe(prive);
        // No vault is passed, so the remote vault already read above is left as it is and only the
        // directory entry is republished.
        await PublierEtEnregistrerAsync(compte, prive, publiques, secours, coffreADeposer: null, cancellationToken);
        return new ActivationMessagerieDto { Empreinte = _crypto.Empreinte(publiques) };
    }

    public async Task ResellerCoffreAsync(string nouveauMotDePasse, CancellationToken cancellationToken = default)
    {
        // The account's stored hash must already match the new password, otherwise this throws
        // before anything is resealed.
        var compte = await VerifierMotDePasseAsync(nouveauMotDePasse, cancellationToken);
        var local = await _depot.GetTrousseauAsync(_contexte.CompteId, cancellationToken);
        if (local is null) return; // pas encore activée : rien à resceller.

        // Les secrets sont déjà déverrouillés en mémoire : le coffre se rescelle sans saisie de la
        // clé de secours, laquelle reste inchangée.
        var prive = await _contexte.TrousseauAsync(cancellationToken);
        // The recovery key is read back from its protected local copy, so the resealed vault keeps
        // the same recovery key the user printed.
        var secours = _protection.Deproteger(local.CleSecoursProtegee, _contexte.UsageTrousseau);
        var secrets = _coffre.Deriver(nouveauMotDePasse, compte.Identifiant, _identite.ContexteDerivation);
        var coffre = _coffre.Sceller(prive, secrets.CleCoffre, secours, _contexte.UtilisateurId);
        // Only the remote vault is replaced; the local ring and the directory entry stay as they
        // were.
        await _annuaire.DeposerCoffreAsync(_contexte.UtilisateurId, coffre, cancellationToken);
    }

    private async Task<CompteUtilisateur> VerifierMotDePasseAsync(string motDePasse, CancellationToken cancellationToken)
    {
        // A missing account and a wrong or empty password both raise DomainException, so every
        // caller stops before any key is generated or opened.
        var compte = await _comptes.GetByIdAsync(_contexte.CompteId, cancellationToken)
            ?? throw new DomainException("Compte introuvable.");
        if (string.IsNullOrEmpty(motDePasse) || !MotDePasseHasher.Verifier(motDePasse, compte.HashMotDePasse))
            throw new DomainException("Mot de passe incorrect.");
        return compte;
    }

    private async Task ExigerNonActiveeAsync(CancellationToken cancellationToken)
    {
        if (await EstActiveeAsync(cancellationToken))
            throw new DomainException("La messagerie sécurisée est déjà activée sur ce poste.");
    }

    private async Task PublierEtEnregistrerAsync(
        CompteUtilisateur compte, TrousseauPrive prive, ClesPubliques publiques,
        byte[] secours, CoffreScelle? coffreADeposer, CancellationToken cancellationToken)
    {
        // One timestamp feeds both the local creation date and the directory entry, keeping the
        // two consistent.
        var maintenant = _horloge.GetUtcNow();
        var usage = _contexte.UsageTrousseau;

        // Trousseau AVANT la fiche : si la publication échoue, l'état local est effacé pour
        // reprendre l'activation ; l'inverse laisserait une fiche sans clé privée.
        await _depot.EnregistrerTrousseauAsync(new TrousseauLocal
        {
            CompteId = compte.Id,
            UtilisateurId = _contexte.UtilisateurId,
            ChiffrementPrivProtege = _protection.Proteger(prive.ChiffrementPkcs8, usage),
            SignaturePrivProtege = _protection.Proteger(prive.SignaturePkcs8, usage),
            CleSecoursProtegee = _protection.Proteger(secours, usage),
            ChiffrementSpki = publiques.ChiffrementSpki,
            SignatureSpki = publiques.SignatureSpki,
            DateCreation = maintenant.UtcDateTime
        }, cancellationToken);

        try
        {
            // The deposit runs before publication inside the same try, so a failed deposit also
            // rolls back the local ring.
            if (coffreADeposer is not null)
                await _annuaire.DeposerCoffreAsync(_contexte.UtilisateurId, coffreADeposer, cancellationToken);
            await _annuaire.PublierFicheAsync(new FicheAnnuaire(
                _contexte.UtilisateurId,
                compte.Id,
                _contexte.NomAffiche,
                _contexte.Grade,
                compte.PosteEmploiId,
                compte.EstActif,
                publiques,
                maintenant,
                "Aucun",
                7), cancellationToken);
        }
        catch
        {
            // La publication a échoué : l'état local est ramené à « non activée ».
            await _depot.SupprimerTrousseauAsync(compte.Id, CancellationToken.None);
            // The original failure is rethrown after the rollback; the delete uses
            // CancellationToken.None so that a cancelled request still clears the local ring.
            throw;
        }
    }
}
