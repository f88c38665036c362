/*
 * Converts account entities into DTOs and turns client-supplied text into domain values:
 * accreditation names become a flag mask and back, free text is trimmed and length-checked, and
 * admin levels are parsed. ToDto relies on RegleCompte for the effective level, the effective
 * accreditations and the lock state. Any input that cannot be mapped raises a DomainException.
 */
using LanbeLia.Contracts.Comptes;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Application.Mapping;

public static class CompteMapper
{
    /// <summary>
    /// If no post is passed, the code and title fall back to placeholder text instead of failing.
    /// EstAdministrateurParPoste is true only when the level derived with the post ranks above the
    /// account's own level in enum order. The lock state is judged against the caller's
    /// maintenantUtc, not the system clock.
    /// </summary>
    public static CompteUtilisateurDto ToDto(CompteUtilisateur c, PosteEmploi? poste, DateTime maintenantUtc) =>
        new()
        {
            Id = c.Id,
            Identifiant = c.Identifiant,
            NomAffiche = c.NomAffiche,
            Grade = c.Grade,
            PosteEmploiId = c.PosteEmploiId,
            PosteCode = poste?.Code ?? "?",
            PosteIntitule = poste?.Intitule ?? "Poste introuvable",
            NiveauAdministration = c.NiveauAdministration.ToString(),
            NiveauEffectif = RegleCompte.NiveauEffectif(c, poste).ToString(),
            EstAdministrateurParPoste = RegleCompte.NiveauEffectif(c, poste) > c.NiveauAdministration,
            Accreditations = VersListe(RegleCompte.AccreditationsEffectives(c, poste)),
            EstActif = c.EstActif,
            EstVerrouille = RegleCompte.EstVerrouille(c, maintenantUtc),
            VerrouilleJusqua = c.VerrouilleJusqua,
            DoitChangerMotDePasse = c.DoitChangerMotDePasse,
            DateCreation = c.DateCreation,
            DerniereConnexion = c.DerniereConnexion
        };

    /// <summary>Transforme un masque d'accréditations en liste des noms individuels (hors Toutes, vide).</summary>
    public static IReadOnlyList<string> VersListe(Accreditations accreditations) =>
        Enum.GetValues<Accreditations>()
            .Where(a => a is not Accreditations.Aucune and not Accreditations.Toutes && accreditations.HasFlag(a))
            .Select(a => a.ToString())
            .ToList();

    /// <summary>Parse une liste de noms en masque ; un nom inconnu lève une erreur métier.</summary>
    public static Accreditations ParseAccreditations(IEnumerable<string> valeurs)
    {
        // A null or empty sequence yields Aucune.
        var resultat = Accreditations.Aucune;
        foreach (var v in valeurs ?? [])
        {
            // TryParse also accepts numeric and comma-separated inputs, and IsDefined then rejects
            // any value that is not a single declared member. For example, a number with no
            // matching member throws here.
            if (!Enum.TryParse<Accreditations>(v, true, out var a) || !Enum.IsDefined(a))
                throw new DomainException($"Accréditation inconnue : {v}.");
            resultat |= a;
        }
        return resultat;
    }

    public static string NormaliserTexte(string? valeur, int longueurMax)
    {
        // Null becomes an empty string. The length is measured after trimming, so surrounding
        // whitespace never counts toward longueurMax.
        var v = valeur?.Trim() ?? string.Empty;
        if (v.Length > longueurMax)
            throw new DomainException($"Texte trop long (au plus {longueurMax} caractères).");
        return v;
    }

    /// <summary>
    /// A null or unknown name, or a number with no declared member, makes TryParse or IsDefined
    /// fail, which throws.
    /// </summary>
    public static NiveauAdministration ParseNiveau(string value) =>
        Enum.TryParse<NiveauAdministration>(value, ignoreCase: true, out var n) && Enum.IsDefined(n)
            ? n
            : throw new DomainException($"Niveau d'administration inconnu : {value}.");
}
