using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Application.Messagerie;
using LanbeLia.Contracts.Comptes;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Application.Services;

/// <summary>
/// Connexion et changement de mot de passe. Message d'erreur UNIQUE pour un
/// identifiant inconnu ou un mauvais mot de passe, afin de ne pas révéler
/// l'existence d'un compte.
/// </summary>
/// <remarks>
/// <para>
/// Un compte inconnu sur ce PC est demandé au serveur en ligne, s'il est
/// configuré, <b>avant</b> de répondre « identifiant inconnu ». Le compte
/// recopié reçoit un hash calculé localement : le secret n'est jamais
/// recopié depuis le serveur.
/// </para>
/// </remarks>
public sealed class AuthentificationService : IAuthentificationService
{
    public const string MessageEchec = "Identifiant ou mot de passe incorrect.";

    /// <summary>
    /// Variante proposée quand le compte est inconnu sur ce PC et n'a pas pu
    /// être obtenu en ligne.
    /// </summary>
    public const string MessageEchecHorsLigne =
        MessageEchec + " Si vous vous connectez pour la première fois sur ce PC, "
        + "vérifiez la connexion Internet : votre compte est vérifié en ligne.";

    private const string ComptePromu = PolitiqueComptes.IdentifiantSuperAdministrateur;

    private readonly ICompteUtilisateurRepository _comptes;
    private readonly IPosteEmploiRepository _postes;
    private readonly ISessionUtilisateur _session;
    private readonly TimeProvider _horloge;
    private readonly OptionsSecurite _options;
    private readonly IConnexionEnLigne? _connexionEnLigne;
    private readonly IApresChangementMotDePasse? _apresChangement;
    private string? _hashFactice;

    // Dépendances optionnelles : quand `connexionEnLigne` est nulle, un
    // identifiant inconnu est refusé sans interroger le serveur.
    public AuthentificationService(
        ICompteUtilisateurRepository comptes,
        IPosteEmploiRepository postes,
        ISessionUtilisateur session,
        TimeProvider horloge,
        OptionsSecurite options,
        IConnexionEnLigne? connexionEnLigne = null,
        IApresChangementMotDePasse? apresChangement = null)
    {
        _comptes = comptes;
        _postes = postes;
        _session = session;
        _horloge = horloge;
        _options = options;
        _connexionEnLigne = connexionEnLigne;
        _apresChangement = apresChangement;
    }

    /// <summary>
    /// All time rules use UTC through the injected TimeProvider, so tests can fix the current time.
    /// </summary>
    private DateTime MaintenantUtc => _horloge.GetUtcNow().UtcDateTime;

    public Task<bool> ExisteCompteAsync(CancellationToken cancellationToken = default)
        => _comptes.ExisteAsync(cancellationToken);

    public async Task<ResultatConnexionDto> ConnecterAsync(
        string identifiant, string motDePasse, CancellationToken cancellationToken = default)
    {
        var normalise = Normaliser(identifiant);
        var compte = normalise is null
            ? null
            : await _comptes.GetByIdentifiantAsync(normalise, cancellationToken);

        // Inconnu sur ce PC : on interroge le serveur en ligne.
        if (compte is null && normalise is not null && _connexionEnLigne is not null)
        {
            var (recopie, erreur) = await RecopierCompteEnLigneAsync(
                normalise, motDePasse, cancellationToken);
            if (recopie is null)
            {
                // A failed copy returns its own reason and never falls through to the local checks
                // below.
                return Echec(erreur);
            }

            // Le compte vient d'être recopié : on en ouvre la session
            // comme pour un compte local.
            return await OuvrirSessionAsync(recopie, motDePasse, cancellationToken);
        }

        // The dummy verification spends the same PBKDF2 work as a real check, so an unknown or
        // disabled account cannot be told apart by response time.
        if (compte is null || !compte.EstActif)
        {
            // Même temps de réponse que pour un mot de passe incorrect.
            MotDePasseHasher.Verifier(motDePasse, HashFactice());
            return Echec(compte is null
                ? MessageEchec
                : "Ce compte est désactivé : contactez l'administrateur.");
        }

        // A locked account is refused before the password is checked. Even a correct password does
        // not reset the counter during the lock.
        if (RegleCompte.EstVerrouille(compte, MaintenantUtc))
        {
            return Echec(MessageVerrouillage(compte));
        }

        if (!MotDePasseHasher.Verifier(motDePasse, compte.HashMotDePasse))
        {
            // The failure counter is persisted before answering. A lost update would let attempts
            // go uncounted.
            RegleCompte.EnregistrerEchec(compte, MaintenantUtc);
            await _comptes.UpdateAsync(compte, cancellationToken);
            // The lock is checked again after recording the failure. The attempt that crosses the
            // threshold therefore already gets the lock message instead of the generic one.
            return Echec(RegleCompte.EstVerrouille(compte, MaintenantUtc)
                ? MessageVerrouillage(compte)
                : MessageEchec);
        }

        return await OuvrirSessionAsync(compte, motDePasse, cancellationToken);
    }

    public async Task<string?> ChangerMotDePasseAsync(
        string motDePasseActuel, string nouveauMotDePasse, CancellationToken cancellationToken = default)
    {
        // A closed session, or an id that no longer exists, both end with the same exception.
        var compte = (_session.CompteId is { } id
            ? await _comptes.GetByIdAsync(id, cancellationToken)
            : null)
            ?? throw new DomainException("Aucun compte connecté.");

        if (!MotDePasseHasher.Verifier(motDePasseActuel, compte.HashMotDePasse))
        {
            throw new DomainException("Le mot de passe actuel est incorrect.");
        }
        // This comparison runs only after the current password is proven. It therefore never tells
        // whether a wrong guess equals the new password.
        if (motDePasseActuel == nouveauMotDePasse)
        {
            throw new DomainException("Le nouveau mot de passe doit être différent de l'actuel.");
        }

        RegleCompte.ValiderMotDePasse(nouveauMotDePasse, compte.Identifiant);

        // The local hash is saved before propagation. A failed relay leaves the new password in
        // force on this PC.
        compte.HashMotDePasse = MotDePasseHasher.Hacher(nouveauMotDePasse, _options.IterationsPbkdf2);
        compte.DoitChangerMotDePasse = false;
        await _comptes.UpdateAsync(compte, cancellationToken);

        var messageEnvoi = await PropagerChangementAsync(
            nouveauMotDePasse, cancellationToken);

        // La valeur de retour signale au code appelant une propagation
        // manquée sans transformer un succès local en erreur (le changement
        // vaut localement dans tous les cas).
        return messageEnvoi;
    }

    public void Deconnecter() => _session.Fermer();

    /// <summary>
    /// Fait suivre un changement de mot de passe fraîchement validé.
    /// </summary>
    /// <remarks>
    /// Un crochet absent vaut pour un succès. Le changement est déjà en base
    /// quand on appelle ici : son échec ne remet pas le mot de passe local en
    /// cause, il est seulement signalé par le message retourné.
    /// </remarks>
    private async Task<string?> PropagerChangementAsync(
        string nouveauMotDePasse, CancellationToken cancellationToken)
    {
        if (_apresChangement is null)
        {
            return null;
        }
        try
        {
            await _apresChangement.ExecuterAsync(nouveauMotDePasse, cancellationToken);
            return null;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            return "Mot de passe changé sur ce PC, mais pas encore en ligne ("
                 + ex.Message
                 + "). Changez-le de nouveau une fois connecté à Internet, "
                 + "sinon l'ancien restera demandé sur les autres PC.";
        }
    }

    private async Task<ResultatConnexionDto> OuvrirSessionAsync(
        CompteUtilisateur compte, string motDePasse, CancellationToken cancellationToken)
    {
        var poste = await _postes.GetByIdAsync(compte.PosteEmploiId, cancellationToken);
        // A missing or disabled post blocks the session even with a correct password. In that case
        // neither the success nor a rehash is saved.
        if (poste is null || !poste.EstActif)
        {
            return Echec("Le poste d'emploi de ce compte est désactivé : contactez l'administrateur.");
        }

        RegleCompte.EnregistrerSucces(compte, MaintenantUtc);
        // On success the hash is recomputed when it was stored with different parameters, such as
        // an older iteration count. This is only possible here, while the plain password is known.
        // The single UpdateAsync below saves both this change and the success record.
        if (MotDePasseHasher.DoitEtreRecalcule(compte.HashMotDePasse, _options.IterationsPbkdf2))
        {
            compte.HashMotDePasse = MotDePasseHasher.Hacher(motDePasse, _options.IterationsPbkdf2);
        }
        await _comptes.UpdateAsync(compte, cancellationToken);

        var niveau = RegleCompte.NiveauEffectif(compte, poste);
        var accreditations = RegleCompte.AccreditationsEffectives(compte, poste);

        // The level and accreditations come from the account combined with its post, not from the
        // account alone.
        _session.Ouvrir(poste.Id, compte.Id, compte.Identifiant, niveau, accreditations);
        // Identité complète : nom et grade portés par le compte, structure
        // portée par le poste.
        _session.DefinirDetails(compte.NomAffiche, compte.Grade, poste.StructureId);
        return new ResultatConnexionDto
        {
            Succes = true,
            Message = "Connexion réussie.",
            DoitChangerMotDePasse = compte.DoitChangerMotDePasse,
            Identifiant = compte.Identifiant,
            PosteCode = poste.Code,
            PosteIntitule = poste.Intitule,
            NiveauAdministration = niveau.ToString(),
            NomAffiche = compte.NomAffiche,
            Accreditations = CompteMapper.VersListe(accreditations)
        };
    }

    /// <summary>
    /// Cherche le compte sur le serveur en ligne et le recopie sur ce PC,
    /// avec un hash calculé localement.
    /// </summary>
    /// <remarks>
    /// Le service vérifie lui-même que la réponse concerne bien l'identifiant
    /// demandé. Une réponse qui ne correspond pas est traitée comme
    /// <b>inconnue</b> — jamais comme un compte trouvé.
    /// </remarks>
    private async Task<(CompteUtilisateur? Compte, string Raison)> RecopierCompteEnLigneAsync(
        string identifiant, string motDePasse, CancellationToken cancellationToken)
    {
        CompteEnLigneDto? enLigne;
        try
        {
            // Une exception ici vaut « serveur injoignable » : le message
            // reste le même que pour un compte inconnu.
            enLigne = await _connexionEnLigne!.TenterAsync(
                identifiant, motDePasse, cancellationToken);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            enLigne = null;
        }

        // An answer that is missing, or that names a different account once normalised, is treated
        // the same as an unreachable server. It never becomes a found account, so the user always
        // sees the offline variant of the failure message.
        if (enLigne is null || Normaliser(enLigne.Identifiant) != identifiant)
        {
            return (null, MessageEchecHorsLigne);
        }

        // Garde-fous locaux avant de recopier quoi que ce soit.
        if (await _comptes.GetByIdAsync(enLigne.CompteId, cancellationToken) is { } dejaLa)
        {
            return (null, "Ce compte existe déjà sur ce PC sous l'identifiant « "
                          + dejaLa.Identifiant + " ».");
        }
        var poste = await _postes.GetByIdAsync(enLigne.PosteId, cancellationToken);
        if (poste is null || !poste.EstActif)
        {
            return (null,
                "Votre poste d'emploi n'est pas encore dans l'organigramme de ce "
                + "PC : importez l'organigramme publié, puis reconnectez-vous.");
        }

        var compte = new CompteUtilisateur
        {
            Id = enLigne.CompteId,
            Identifiant = identifiant,
            NomAffiche = Tronquer(enLigne.NomAffiche, 128),
            Grade = Tronquer(enLigne.Grade, 64),
            HashMotDePasse = MotDePasseHasher.Hacher(motDePasse, _options.IterationsPbkdf2),
            PosteEmploiId = poste.Id,
            NiveauAdministration = NiveauRecopie(enLigne, identifiant),
            Accreditations = enLigne.Accreditations & Accreditations.Toutes,
            DateCreation = MaintenantUtc,
        };
        await _comptes.AddAsync(compte, cancellationToken);

        return (compte, string.Empty);
    }

    /// <summary>
    /// Niveau accordé à un compte recopié : le niveau le plus élevé n'est
    /// conservé que pour le compte promu, les autres sont ramenés d'un cran.
    /// </summary>
    private static NiveauAdministration NiveauRecopie(
        CompteEnLigneDto enLigne, string identifiant)
    {
        // AdminComptes is kept as is. SuperAdmin survives only for the ComptePromu
        // identifier and becomes AdminComptes for any other account. Every other value,
        // including unexpected ones, becomes Aucun.
        return enLigne.NiveauAdministration switch
        {
            NiveauAdministration.AdminComptes => NiveauAdministration.AdminComptes,
            NiveauAdministration.SuperAdmin
                when identifiant == ComptePromu
                => NiveauAdministration.SuperAdmin,
            NiveauAdministration.SuperAdmin => NiveauAdministration.AdminComptes,
            _ => NiveauAdministration.Aucun,
        };
    }

    /// <summary>
    /// A rejected identifier, for example empty or malformed, becomes null. The caller then answers
    /// with the generic failure.
    /// </summary>
    private static string? Normaliser(string? identifiant)
    {
        try
        {
            return RegleCompte.NormaliserIdentifiant(identifiant);
        }
        catch (DomainException)
        {
            return null;
        }
    }

    private static string? Tronquer(string? texte, int longueurMax)
    {
        // Null becomes empty, and the text is trimmed before it is cut. With a limit of 2, "  abc
        // " gives "ab".
        var propre = texte?.Trim() ?? string.Empty;
        return propre.Length > longueurMax ? propre[..longueurMax] : propre;
    }

    /// <summary>
    /// The dummy hash is computed once per service instance and then reused. It comes from a random
    /// GUID plus a suffix, so no typed password can match it.
    /// </summary>
    private string HashFactice()
        => _hashFactice ??= MotDePasseHasher.Hacher(
            Guid.NewGuid().ToString("N") + "Aa1!", _options.IterationsPbkdf2);

    /// <summary>
    /// The lock end time is shown in local time as hours and minutes. This assumes VerrouilleJusqua
    /// is set whenever the account is locked.
    /// </summary>
    private static string MessageVerrouillage(CompteUtilisateur compte)
        => $"Compte verrouillé après {RegleCompte.SeuilEchecs} échecs "
           + $"jusqu'à {compte.VerrouilleJusqua!.Value.ToLocalTime():HH:mm}.";

    private static ResultatConnexionDto Echec(string message) => new()
    {
        Succes = false,
        Message = message
    };
}
