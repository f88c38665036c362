using System.Security.Cryptography;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Securite;

/// <summary>
/// Fonctions pures des règles du compte utilisateur.
/// Aucun accès aux services : testables isolément.
/// </summary>
public static class RegleCompte
{
    /// <summary>
    /// Longueur minimale du mot de passe.
    /// </summary>
    public const int LongueurMinMotDePasse = 12;

    /// <summary>Échecs successifs avant le verrouillage temporaire du compte.</summary>
    public const int SeuilEchecs = 5;

    /// <summary>Durée du verrouillage temporaire après <see cref="SeuilEchecs"/> échecs.</summary>
    public static readonly TimeSpan DureeVerrouillage = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The upper bound on the length after trimming and lower-casing.
    /// </summary>
    public const int IdentifiantLongueurMax = 128;

    /// <summary>
    /// Normalise et valide un identifiant (courriel). Lève <see cref="DomainException"/> si invalide.
    /// </summary>
    public static string NormaliserIdentifiant(string? identifiant)
    {
        // Null becomes empty and then fails the length check. Trimming comes before the check, so
        // surrounding spaces are accepted and only inner whitespace is refused.
        var valeur = identifiant?.Trim().ToLowerInvariant() ?? string.Empty;
        if (valeur.Length < 3 || valeur.Length > IdentifiantLongueurMax
            || valeur.Any(char.IsWhiteSpace))
        {
            throw new DomainException(
                $"Identifiant invalide : 3 à {IdentifiantLongueurMax} caractères, sans espace.");
        }

        return valeur;
    }

    /// <summary>
    /// Valide la FORME du mot de passe (12 caractères, 3 familles, sans l'identifiant).
    /// Lève <see cref="DomainException"/> si invalide.
    /// </summary>
    public static void ValiderMotDePasse(string? motDePasse, string identifiant)
    {
        // The length is counted in UTF-16 code units.
        if (string.IsNullOrEmpty(motDePasse) || motDePasse.Length < LongueurMinMotDePasse)
        {
            throw new DomainException(
                $"Le mot de passe doit comporter au moins {LongueurMinMotDePasse} caractères.");
        }

        // Four families are tested and any three are enough. Any character that is not a letter or
        // digit, including a space, counts as a symbol.
        var familles = new[]
        {
            motDePasse.Any(char.IsLower),
            motDePasse.Any(char.IsUpper),
            motDePasse.Any(char.IsDigit),
            motDePasse.Any(c => !char.IsLetterOrDigit(c)),
        }.Count(x => x);
        if (familles < 3)
        {
            throw new DomainException(
                "Le mot de passe doit mélanger au moins 3 familles : minuscules, majuscules, chiffres, symboles.");
        }

        // l'identifiant, ou la partie locale du courriel, ne doit pas figurer dans le mot de passe
        var locale = identifiant.Split('@')[0];
        // The full identifier is always tested. The local part is tested only from 3 characters,
        // so a short local such as "jo" does not reject every password containing it. Without an
        // '@', the local part is the whole identifier.
        if (motDePasse.Contains(identifiant, StringComparison.OrdinalIgnoreCase)
            || (locale.Length >= 3 && motDePasse.Contains(locale, StringComparison.OrdinalIgnoreCase)))
        {
            throw new DomainException("Le mot de passe ne doit pas contenir l'identifiant.");
        }
    }

    /// <summary>Une minuscule, une majuscule, un chiffre, un symbole, puis 12 caractères libres, mélangés.</summary>
    public static string GenererMotDePasseProvisoire()
    {
        // One character is drawn from each family, then 12 from the combined pool, giving 16
        // characters. This always meets the 12-character and 3-family rules in ValiderMotDePasse.
        string[] familles =
        {
            "abcdefghijkmnpqrstuvwxyz", "ABCDEFGHJKLMNPQRSTUVWXYZ", "23456789", "!#$%&*+-=?@",
        };
        var tous = string.Concat(familles);
        var chars = familles
            .Select(f => f[RandomNumberGenerator.GetInt32(f.Length)])
            .Concat(Enumerable.Range(0, LongueurMinMotDePasse)
                .Select(_ => tous[RandomNumberGenerator.GetInt32(tous.Length)]))
            .ToArray();
        // The shuffle stops the four guaranteed characters from always sitting in the first four
        // places.
        RandomNumberGenerator.Shuffle(chars);
        return new string(chars);
    }

    /// <summary>
    /// Le niveau effectif dépend du lien avec le poste (source unique). Ces méthodes traduisent le
    /// principe du poste en fonctions pures pour les tests.
    /// </summary>
    public static NiveauAdministration NiveauEffectif(CompteUtilisateur compte, PosteEmploi? poste)
    {
        // Only an active post that is also a unit head raises the level. A null or inactive post
        // leaves the assigned level as it is.
        return PolitiqueComptes.NiveauEffectif(
            compte.NiveauAdministration, poste is { EstActif: true, EstChefStructure: true });
    }

    public static Accreditations AccreditationsEffectives(CompteUtilisateur compte, PosteEmploi? poste)
    {
        return PolitiqueComptes.AccreditationsEffectives(NiveauEffectif(compte, poste), compte.Accreditations);
    }

    /// <summary>True si le verrouillage temporaire est encore actif à l'instant donné.</summary>
    public static bool EstVerrouille(CompteUtilisateur compte, DateTime maintenantUtc)
    {
        // The lock ends exactly at VerrouilleJusqua. When the time equals that value, the account
        // is no longer locked.
        return compte.VerrouilleJusqua is { } jusqua && jusqua > maintenantUtc;
    }

    /// <summary>Enregistre un échec ; applique le verrouillage au seuil atteint.</summary>
    public static void EnregistrerEchec(CompteUtilisateur compte, DateTime maintenantUtc)
    {
        // The counter is not checked against an active lock, so failures made during a lock still
        // count toward the next one.
        compte.EchecsConsecutifs++;
        if (compte.EchecsConsecutifs >= SeuilEchecs)
        {
            compte.VerrouilleJusqua = maintenantUtc + DureeVerrouillage;
            // The counter resets once the lock is set, so 5 more failures are needed to lock
            // again. Each new lock runs a full 15 minutes from that failure.
            compte.EchecsConsecutifs = 0;
        }
    }

    /// <summary>Enregistre une connexion réussie : remet les échecs à zéro.</summary>
    public static void EnregistrerSucces(CompteUtilisateur compte, DateTime maintenantUtc)
    {
        compte.EchecsConsecutifs = 0;
        compte.VerrouilleJusqua = null;
        compte.DerniereConnexion = maintenantUtc;
    }
}
