/*
 * Keeps the messaging identity and local key material for the current workstation session. The
 * account, job post and user identifiers are pinned on first read, and any later read that sees a
 * different session value throws. The private key pair is loaded once from the repository,
 * unprotected under a purpose string derived from the account id, and cached until Oublier zeroes
 * it. Dispose calls Oublier. The organisation view is built once from the post and structure lists
 * and kept for the life of the instance. Archive protection uses a separate purpose string, so it
 * never reuses the key pair's purpose.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Identité et accès aux clés locales du poste courant.
/// </summary>
public sealed class ContexteMessagerie : IDisposable
{
    private readonly ISessionUtilisateur _session;
    private readonly IIdentiteMessagerie _identite;
    private readonly IMessagerieRepository _depot;
    private readonly IPosteEmploiRepository _postes;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly IProtectionLocale _protection;

    /// <summary>
    /// Filled by the first TrousseauAsync call and cleared only by Oublier.
    /// </summary>
    private TrousseauPrive? _trousseau;
    /// <summary>
    /// Built on first request and never rebuilt, so later changes to posts or structures are not
    /// seen by this instance.
    /// </summary>
    private OrganisationMessagerie? _organisation;
    /// <summary>
    /// These three stay null until first read, then hold the value that every later read is
    /// compared against.
    /// </summary>
    private Guid? _compteId;
    private Guid? _posteId;
    private string? _utilisateurId;

    public ContexteMessagerie(
        ISessionUtilisateur session,
        IIdentiteMessagerie identite,
        IMessagerieRepository depot,
        IPosteEmploiRepository postes,
        IStructureOrganisationnelleRepository structures,
        IProtectionLocale protection)
    {
        _session = session;
        _identite = identite;
        _depot = depot;
        _postes = postes;
        _structures = structures;
        _protection = protection;
    }

    /// <summary>
    /// Identifiants de session figés à la première lecture : si la session
    /// change en cours d'opération, l'accès échoue au lieu de délier
    /// identité et coffre-fort.
    /// </summary>
    public Guid CompteId => Figer(ref _compteId, _session.CompteId,
        "Connectez-vous avec votre compte pour utiliser la messagerie.");

    public Guid PosteId => Figer(ref _posteId, _session.PosteId,
        "Aucun poste d'emploi n'est associé à la session.");

    /// <summary>Identifiant d'utilisateur sécurisé, figé lui aussi comme l'identité.</summary>
    public string UtilisateurId
    {
        get
        {
            // A missing identity throws before anything is pinned, so an early failure does not
            // freeze a null value.
            string actuel = _identite.UtilisateurIdCourant
                ?? throw new DomainException("Identité de messagerie indisponible : reconnectez-vous.");
            // The first successful read stores the value. Later reads compare it with ordinal
            // string equality.
            _utilisateurId ??= actuel;
            if (_utilisateurId != actuel)
                throw new DomainException("La session a changé : fermez puis rouvrez la messagerie.");
            return _utilisateurId;
        }
    }

    /// <summary>
    /// Example: the first call with courant G1 stores G1 and returns it. A later call with G2
    /// throws the session-changed error. A null courant throws the absent message whatever is
    /// already pinned.
    /// </summary>
    private static Guid Figer(ref Guid? fige, Guid? courant, string absent)
    {
        Guid actuel = courant ?? throw new DomainException(absent);
        Guid valeur = fige ??= actuel;
        if (valeur != actuel)
            throw new DomainException("La session a changé : fermez puis rouvrez la messagerie.");
        return actuel;
    }

    /// <summary>
    /// Falls back to Identifiant when the display name is blank, then to "?" when that is null too.
    /// </summary>
    public string NomAffiche => string.IsNullOrWhiteSpace(_session.NomAffiche)
        ? (_session.Identifiant ?? "?") : _session.NomAffiche!;

    public string Grade => _session.Grade;

    /// <summary>
    /// The "N" format writes the Guid as 32 hex digits without hyphens. Reading CompteId here also
    /// pins or checks the session account.
    /// </summary>
    public string UsageTrousseau => $"trousseau:{CompteId:N}";

    /// <summary>Chiffrement des pièces jointes de gros volume — séparé du
    /// trousseau pour ne jamais élargir l'exposition de la clé privée.</summary>
    private string UsageArchive => $"archive:{CompteId:N}";

    public async Task<TrousseauPrive> TrousseauAsync(CancellationToken cancellationToken = default)
    {
        if (_trousseau is not null) return _trousseau;
        // A repository with no stored key pair for this account means messaging was never
        // activated here, so the call throws.
        TrousseauLocal local = await _depot.GetTrousseauAsync(CompteId, cancellationToken)
            ?? throw new DomainException("La messagerie sécurisée n'est pas encore activée sur ce poste.");
        // Both private keys are unprotected under the same trousseau purpose.
        _trousseau = new TrousseauPrive(
            _protection.Deproteger(local.ChiffrementPrivProtege, UsageTrousseau),
            _protection.Deproteger(local.SignaturePrivProtege, UsageTrousseau));
        return _trousseau;
    }

    public async Task<OrganisationMessagerie> OrganisationAsync(CancellationToken cancellationToken = default)
    {
        if (_organisation is not null) return _organisation;
        var postes = await _postes.ListAsync(cancellationToken);
        var structures = await _structures.ListAsync(cancellationToken);
        // ToDictionary throws if two posts or two structures share an Id.
        _organisation = new OrganisationMessagerie(
            postes.ToDictionary(p => p.Id),
            structures.ToDictionary(s => s.Id),
            new ArbreOrganisation(structures.Select(s => (s.Id, s.ParentId))));
        return _organisation;
    }

    /// <summary>Identités affichées du poste : utilisateur → nom lisible.</summary>
    public async Task<IReadOnlyDictionary<string, FicheAnnuaireLocale>> AnnuaireAsync(
        CancellationToken cancellationToken = default)
        => (await _depot.ListerAnnuaireAsync(cancellationToken))
           .ToDictionary(f => f.UtilisateurId, StringComparer.Ordinal);

    /// <summary>Clés publiques épinglées par T.O.F.U., par utilisateur.</summary>
    public async Task<IReadOnlyDictionary<string, CleEpinglee>> ClesEpingleesAsync(
        CancellationToken cancellationToken = default)
        => (await _depot.ListerClesEpingleesAsync(CompteId, cancellationToken))
           .ToDictionary(c => c.UtilisateurId, StringComparer.Ordinal);

    /// <summary>
    /// Uses the archive purpose, which is distinct from the trousseau purpose even for the same
    /// account.
    /// </summary>
    public byte[] ProtegerArchive(byte[] clair) => _protection.Proteger(clair, UsageArchive);

    public byte[] OuvrirArchive(byte[] protege) => _protection.Deproteger(protege, UsageArchive);

    public void Dispose() => Oublier();

    /// <summary>Efface le matériel de clé du contexte (fermeture de la session).</summary>
    public void Oublier()
    {
        if (_trousseau is not null)
        {
            // Zeroes the arrays in place, so any other reference to this TrousseauPrive also sees
            // zeroed keys.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(_trousseau.ChiffrementPkcs8);
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(_trousseau.SignaturePkcs8);
            _trousseau = null;
        }
    }
}
