/*
 * Holds the fixed list of official military grades and turns user input into grade codes. A code
 * is three characters from A–Z and 0–9, and NormaliserCode (trim plus upper-case) runs before each
 * code comparison, so code lookups ignore case and surrounding spaces.
 * ResoudreCodeDepuisLibelleOuCode tries a code first, then an alias label, then an official label.
 * CreerPersonnalise builds a non-official grade only after checking that the code is well formed
 * and not already official, and that the label is present and short enough. All state is static
 * and built once when the type is initialised.
 */
using System.Text.RegularExpressions;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;

namespace LanbeLia.Domain.Referentiels;

/// <summary>Liste des grades militaires codifiés.</summary>
public static partial class CatalogueGrades
{
    /// <summary>Code alphanumérique de 3 caractères (majuscules et chiffres).</summary>
    public static readonly Regex CodeValide = CodeRegex();

    /// <summary>
    /// The pattern is anchored at both ends, so only exactly three upper-case letters or digits
    /// match; lower case fails unless it is upper-cased first.
    /// </summary>
    [GeneratedRegex("^[A-Z0-9]{3}$")]
    private static partial Regex CodeRegex();

    /// <summary>
    /// Each entry gives a code, label, category, component, a number and a flag. The number falls
    /// down the list, and equivalent grades in different components share it (GAR, GAA and AMI are
    /// all 100). Every official entry passes false as the flag. Codes are stored in upper case,
    /// which the exact comparison in ChercherOfficiel relies on.
    /// </summary>
    private static readonly GradeMilitaire[] Officiels =
    [
        new("GAR", "Général d'armée", CategorieGrade.OfficiersGeneraux, Composante.Terre, 100, false),
        new("GAA", "Général d'armée aérienne", CategorieGrade.OfficiersGeneraux, Composante.Air, 100, false),
        new("AMI", "Amiral", CategorieGrade.OfficiersGeneraux, Composante.Marine, 100, false),
        new("GCA", "Général de corps d'armée", CategorieGrade.OfficiersGeneraux, Composante.Terre, 90, false),
        new("GCR", "Général de corps d'armée aérienne", CategorieGrade.OfficiersGeneraux, Composante.Air, 90, false),
        new("VAE", "Vice-amiral d'escadre", CategorieGrade.OfficiersGeneraux, Composante.Marine, 90, false),
        new("GDI", "Général de division", CategorieGrade.OfficiersGeneraux, Composante.Terre, 80, false),
        new("GDA", "Général de division aérienne", CategorieGrade.OfficiersGeneraux, Composante.Air, 80, false),
        new("VAM", "Vice-amiral", CategorieGrade.OfficiersGeneraux, Composante.Marine, 80, false),
        new("GBR", "Général de brigade", CategorieGrade.OfficiersGeneraux, Composante.Terre, 70, false),
        new("GBA", "Général de brigade aérienne", CategorieGrade.OfficiersGeneraux, Composante.Air, 70, false),
        new("CAM", "Contre-amiral", CategorieGrade.OfficiersGeneraux, Composante.Marine, 70, false),
        new("COM", "Colonel-major", CategorieGrade.OfficiersSuperieurs, Composante.Terre, 65, false),
        new("CVM", "Capitaine de vaisseau-major", CategorieGrade.OfficiersSuperieurs, Composante.Marine, 65, false),
        new("COL", "Colonel", CategorieGrade.OfficiersSuperieurs, Composante.Terre, 60, false),
        new("CVA", "Capitaine de vaisseau", CategorieGrade.OfficiersSuperieurs, Composante.Marine, 60, false),
        new("LCL", "Lieutenant-colonel", CategorieGrade.OfficiersSuperieurs, Composante.Terre, 55, false),
        new("CFR", "Capitaine de frégate", CategorieGrade.OfficiersSuperieurs, Composante.Marine, 55, false),
        new("CDT", "Commandant", CategorieGrade.OfficiersSuperieurs, Composante.Terre, 50, false),
        new("CCO", "Capitaine de corvette", CategorieGrade.OfficiersSuperieurs, Composante.Marine, 50, false),
        new("CNE", "Capitaine", CategorieGrade.OfficiersSubalternes, Composante.Terre, 45, false),
        new("LVA", "Lieutenant de vaisseau", CategorieGrade.OfficiersSubalternes, Composante.Marine, 45, false),
        new("LTN", "Lieutenant", CategorieGrade.OfficiersSubalternes, Composante.Terre, 40, false),
        new("EV1", "Enseigne de vaisseau de 1re classe", CategorieGrade.OfficiersSubalternes, Composante.Marine, 40, false),
        new("SLT", "Sous-lieutenant", CategorieGrade.OfficiersSubalternes, Composante.Terre, 35, false),
        new("EV2", "Enseigne de vaisseau de 2e classe", CategorieGrade.OfficiersSubalternes, Composante.Marine, 35, false),
        new("ASP", "Aspirant", CategorieGrade.OfficiersSubalternes, Composante.Commun, 30, false),
        new("ADM", "Adjudant-major", CategorieGrade.SousOfficiers, Composante.Terre, 28, false),
        new("MMA", "Maître-major", CategorieGrade.SousOfficiers, Composante.Marine, 28, false),
        new("ADC", "Adjudant-chef", CategorieGrade.SousOfficiers, Composante.Terre, 26, false),
        new("MPR", "Maître principal", CategorieGrade.SousOfficiers, Composante.Marine, 26, false),
        new("ADJ", "Adjudant", CategorieGrade.SousOfficiers, Composante.Terre, 24, false),
        new("PMA", "Premier maître", CategorieGrade.SousOfficiers, Composante.Marine, 24, false),
        new("SCH", "Sergent-chef", CategorieGrade.SousOfficiers, Composante.Terre, 22, false),
        new("MAI", "Maître", CategorieGrade.SousOfficiers, Composante.Marine, 22, false),
        new("MDC", "Maréchal des logis-chef", CategorieGrade.SousOfficiers, Composante.Gendarmerie, 22, false),
        new("SGT", "Sergent", CategorieGrade.SousOfficiers, Composante.Terre, 20, false),
        new("SMA", "Second maître", CategorieGrade.SousOfficiers, Composante.Marine, 20, false),
        new("MDL", "Maréchal des logis", CategorieGrade.SousOfficiers, Composante.Gendarmerie, 20, false),
        new("CCH", "Caporal-chef", CategorieGrade.MilitairesDuRang, Composante.Terre, 16, false),
        new("QM1", "Quartier-maître de 1re classe", CategorieGrade.MilitairesDuRang, Composante.Marine, 16, false),
        new("CPL", "Caporal", CategorieGrade.MilitairesDuRang, Composante.Terre, 14, false),
        new("QM2", "Quartier-maître de 2e classe", CategorieGrade.MilitairesDuRang, Composante.Marine, 14, false),
        new("1CL", "Soldat de 1re classe", CategorieGrade.MilitairesDuRang, Composante.Terre, 12, false),
        new("MT1", "Matelot de 1re classe", CategorieGrade.MilitairesDuRang, Composante.Marine, 12, false),
        new("2CL", "Soldat de 2e classe", CategorieGrade.MilitairesDuRang, Composante.Terre, 10, false),
        new("MT2", "Matelot de 2e classe", CategorieGrade.MilitairesDuRang, Composante.Marine, 10, false),
        new("GND", "Gendarme", CategorieGrade.MilitairesDuRang, Composante.Gendarmerie, 10, false),
    ];

    /// <summary>
    /// Keys are compared ignoring case but not accents, so accented and plain spellings are listed
    /// separately. With indexer syntax, a repeated key would silently replace the earlier value
    /// instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, string> AliasLibelles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Général d'armée"] = "GAR",
        ["General d'armee"] = "GAR",
        ["Général de brigade"] = "GBR",
        ["General de brigade"] = "GBR",
        ["GB"] = "GBR",
        ["Colonel-major"] = "COM",
        ["Colonel major"] = "COM",
        ["Colonel"] = "COL",
        ["Lieutenant-colonel"] = "LCL",
        ["Lieutenant colonel"] = "LCL",
        ["Commandant"] = "CDT",
        ["Capitaine"] = "CNE",
        ["Lieutenant"] = "LTN",
        ["Sous-lieutenant"] = "SLT",
        ["Sous lieutenant"] = "SLT",
        ["Aspirant"] = "ASP",
        ["Adjudant-major"] = "ADM",
        ["Adjudant-chef"] = "ADC",
        ["Adjudant chef"] = "ADC",
        ["Adjudant"] = "ADJ",
        ["Sergent-chef"] = "SCH",
        ["Sergent chef"] = "SCH",
        ["Sergent"] = "SGT",
        ["Caporal-chef"] = "CCH",
        ["Caporal chef"] = "CCH",
        ["Caporal"] = "CPL",
        ["Soldat de 1re classe"] = "1CL",
        ["Soldat de 1ère classe"] = "1CL",
        ["Première classe"] = "1CL",
        ["Soldat de 2e classe"] = "2CL",
        ["Soldat de 2ème classe"] = "2CL",
        ["Deuxième classe"] = "2CL",
        ["Soldat"] = "2CL",
    };

    /// <summary>Tous les grades officiels codifiés.</summary>
    public static IReadOnlyList<GradeMilitaire> OfficielsTous => Officiels;

    /// <summary>Vérifie qu'un code est conforme (exactement 3 caractères).</summary>
    public static void EnsureCodeValide(string? code)
    {
        // Trimming and upper-casing happen before the match, so " col " passes, while "CO",
        // "COLS", null and blank input all throw.
        if (string.IsNullOrWhiteSpace(code) || !CodeValide.IsMatch(code.Trim().ToUpperInvariant()))
        {
            throw new DomainException("Le code de grade doit comporter exactement 3 caractères (A–Z, 0–9).");
        }
    }

    /// <summary>Cherche un grade officiel par code (insensible à la casse).</summary>
    public static GradeMilitaire? ChercherOfficiel(string code)
    {
        // The code must not be null, because NormaliserCode calls Trim on it.
        var normalise = NormaliserCode(code);
        // Scans the list in order with an exact ordinal match on the normalised code, and returns
        // null when nothing matches.
        return Officiels.FirstOrDefault(g => g.Code == normalise);
    }

    /// <summary>Indique si le code correspond à un grade officiel.</summary>
    public static bool EstCodeOfficiel(string code) => ChercherOfficiel(code) is not null;

    /// <summary>
    /// Retrouve le code depuis un code ou un libellé de grade.
    /// </summary>
    public static string? ResoudreCodeDepuisLibelleOuCode(string valeur)
    {
        // Blank input resolves to null instead of throwing.
        if (string.IsNullOrWhiteSpace(valeur))
        {
            return null;
        }

        var brut = valeur.Trim();
        var normalise = NormaliserCode(brut);

        // Input shaped like a code is returned only if it is known. A well-formed but unknown code
        // such as "XYZ" falls through to the label lookups below.
        if (normalise.Length == 3 && CodeValide.IsMatch(normalise))
        {
            if (EstCodeOfficiel(normalise) || AliasLibelles.ContainsValue(normalise))
            {
                return normalise;
            }
        }

        // The alias lookup uses the trimmed input as typed: "Colonel major" gives "COM" and "gb"
        // gives "GBR".
        if (AliasLibelles.TryGetValue(brut, out var parAlias))
        {
            return parAlias;
        }

        // The last step matches a full official label, ignoring case but not accents: "Capitaine
        // de frégate" gives "CFR", while "Capitaine de fregate" gives null.
        var officiel = Officiels.FirstOrDefault(g =>
            string.Equals(g.Libelle, brut, StringComparison.OrdinalIgnoreCase));

        return officiel?.Code;
    }

    /// <summary>Normalise un code (majuscules, trim).</summary>
    public static string NormaliserCode(string code) => code.Trim().ToUpperInvariant();

    /// <summary>Crée un grade personnalisé (code valide, non officiel).</summary>
    public static GradeMilitaire CreerPersonnalise(string code, string libelle, CategorieGrade categorie = CategorieGrade.OfficiersSubalternes)
    {
        // Checks run in this order: format (which also rejects null), then a clash with an
        // official code, then the label. The first failure throws DomainException.
        EnsureCodeValide(code);
        // For example, " abc" becomes "ABC".
        var c = NormaliserCode(code);
        if (EstCodeOfficiel(c))
        {
            throw new DomainException($"Le code « {c} » est déjà un grade officiel.");
        }
        // The length is checked after trimming, so a 64-character label with spaces around it
        // passes.
        if (string.IsNullOrWhiteSpace(libelle) || libelle.Trim().Length > 64)
        {
            throw new DomainException("Le libellé du grade est obligatoire (64 caractères maximum).");
        }
        // Stores the trimmed label with component Commun, number 0 and flag true, unlike every
        // official entry.
        return new GradeMilitaire(c, libelle.Trim(), categorie, Composante.Commun, 0, true);
    }
}
