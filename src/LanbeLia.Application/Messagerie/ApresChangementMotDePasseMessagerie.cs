using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Abstractions;

namespace LanbeLia.Application.Messagerie;

/// <summary>Maintient la messagerie alignée sur le compte SSO : re-scelle le coffre (mot de passe local)
/// et propage le mot de passe dérivé pour la connexion distante. Sans effet si la messagerie est inactive.</summary>
public sealed class ApresChangementMotDePasseMessagerie : IApresChangementMotDePasse
{
    private readonly IActivationMessagerieService _activation;
    private readonly IConnexionDistante _connexion;
    private readonly ICoffreCles _coffre;
    private readonly IIdentiteMessagerie _identite;
    private readonly ISessionUtilisateur _session;

    public ApresChangementMotDePasseMessagerie(
        IActivationMessagerieService activation,
        IConnexionDistante connexion,
        ICoffreCles coffre,
        IIdentiteMessagerie identite,
        ISessionUtilisateur session)
    {
        _activation = activation;
        _connexion = connexion;
        _coffre = coffre;
        _identite = identite;
        _session = session;
    }

    /// <summary>
    /// Runs only when a user is signed in and messaging is enabled; otherwise it returns without
    /// touching the server or the vault.
    /// </summary>
    public async Task ExecuterAsync(string nouveauMotDePasse, CancellationToken cancellationToken = default)
    {
        var identifiant = _session.Identifiant;
        // A null identifier stops here before the activation check is awaited, so no derivation
        // happens for an anonymous session.
        if (identifiant is null || !await _activation.EstActiveeAsync(cancellationToken))
            return;

        // The remote password is derived from the new password, the user's identifier and the
        // messaging derivation context, so the same inputs always produce the same remote
        // password.
        var derives = _coffre.Deriver(nouveauMotDePasse, identifiant, _identite.ContexteDerivation);

        // Propager le nouveau mot de passe messagerie (d'abord : si le serveur le refuse, on n'altère pas le coffre).
        await _connexion.ChangerMotDePasseAsync(derives.MotDePasseDistant, cancellationToken);

        // Puis re-sceller le coffre local.
        await _activation.ResellerCoffreAsync(nouveauMotDePasse, cancellationToken);
    }
}
