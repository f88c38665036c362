/*
 * Checks a local login against the online account. The identifier is normalised, and the key vault
 * turns the password into a remote password, using the project id as context. ConnexionFirebase
 * then signs in and reads the directory entry. A null result means the caller keeps only the local
 * identity.
 */
using System.Net.Http;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Cloud;

/// <summary>Gating en ligne du chemin UI : mot de passe local → mot de passe distant dérivé → compte distant.</summary>
public sealed class ConnexionEnLigneFirebase : IConnexionEnLigne
{
    private readonly ConnexionFirebase _connexion;
    private readonly ICoffreCles _coffre;

    public ConnexionEnLigneFirebase(ConnexionFirebase connexion, ICoffreCles coffre)
    {
        _connexion = connexion;
        _coffre = coffre;
    }

    public async Task<CompteEnLigneDto?> TenterAsync(string identifiant, string motDePasse, CancellationToken cancellationToken = default)
    {
        var normalise = RegleCompte.NormaliserIdentifiant(identifiant);
        // The same normalised identifier feeds both the derivation and the sign-in, so the remote
        // password depends only on the password, the normalised identifier and the project id.
        var secrets = _coffre.Deriver(motDePasse, normalise, _connexion.ContexteDerivation);
        try
        {
            var fiche = await _connexion.OuvrirCompteDistantAsync(normalise, secrets.MotDePasseDistant, cancellationToken);
            if (fiche?.CompteId is not { } compteId) return null;   // suspendu/absent : l'identité locale reste utilisable
            // An unknown or missing administration level falls back to the enum default instead of
            // failing the login. Server errors that OuvrirCompteDistantAsync raises as
            // HttpRequestException land in the catch below and also give null.
            return new CompteEnLigneDto(
                compteId, normalise, fiche.NomAffiche, fiche.Grade, fiche.PosteId,
                Enum.TryParse<NiveauAdministration>(fiche.NiveauAdministration, out var n) ? n : default,
                (Accreditations)fiche.Accreditations);
        }
        catch (Exception e) when (e is System.Net.Http.HttpRequestException or TaskCanceledException)
        {
            return null;   // hors ligne : la connexion normale prévaut
        }
    }
}
