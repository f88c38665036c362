/*
 * Turns a DocumentEdition into a MilitaryTableModel for one of three official layouts:
 * chronogramme, PTA or evaluation report. The model holds a title, a list of columns with Star
 * weights and alignment, and a list of rows. Compose picks the layout from the document type. Each
 * layout method then builds its own column list and a function that gives the cells for one line.
 * BuildRows walks the document's lines in order, calls that function for each, and inserts a
 * group-header row whenever the category title changes. The shared helpers CodeMission and
 * FormatAvecCode build the mission and task labels from a line's hierarchical code, so every
 * layout shows codes the same way.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Printing;

/// <summary>
/// Composition des tableaux officiels (Chronogramme, PTA, Rapport).
/// </summary>
public static class MilitaryTableComposer
{
    /// <summary>
    /// Months in calendar order, kept in step with MoisLettres, so the Nth header letter labels the
    /// Nth planning cell of each chronogramme row.
    /// </summary>
    private static readonly PeriodiciteMois[] Mois =
    [
        PeriodiciteMois.Jan, PeriodiciteMois.Fev, PeriodiciteMois.Mar, PeriodiciteMois.Avr,
        PeriodiciteMois.Mai, PeriodiciteMois.Juin, PeriodiciteMois.Juil, PeriodiciteMois.Aout,
        PeriodiciteMois.Sep, PeriodiciteMois.Oct, PeriodiciteMois.Nov, PeriodiciteMois.Dec
    ];

    /// <summary>
    /// Header letters only. Several repeat (J, M, A), so a month column cannot be found by its
    /// header text.
    /// </summary>
    private static readonly string[] MoisLettres =
    ["J", "F", "M", "A", "M", "J", "J", "A", "S", "O", "N", "D"];

    /// <summary>
    /// Only Pta and RapportEvaluation get their own layout; every other type value, including
    /// unlisted ones, gets the chronogramme.
    /// </summary>
    public static MilitaryTableModel Compose(DocumentEdition document) => document.Type switch
    {
        TypeDocumentEdition.Pta => ComposePta(document),
        TypeDocumentEdition.RapportEvaluation => ComposeRapport(document),
        _ => ComposeChronogramme(document)
    };

    /// <summary>Titre officiel affiché sur le document.</summary>
    public static string TitreOfficiel(DocumentEdition document) => document.Type switch
    {
        TypeDocumentEdition.Pta =>
            string.IsNullOrWhiteSpace(document.Titre)
                ? $"PLAN DE TRAVAIL ANNUEL (PTA) — EXERCICE {document.Annee}"
                : document.Titre,
        TypeDocumentEdition.RapportEvaluation =>
            string.IsNullOrWhiteSpace(document.Titre)
                ? $"RAPPORT D'ÉVALUATION {document.PeriodeLibelle.ToUpperInvariant()} — EXERCICE {document.Annee}"
                : document.Titre,
        _ =>
            string.IsNullOrWhiteSpace(document.Titre)
                ? $"CHRONOGRAMME ANNUEL D'ACTIVITÉS — EXERCICE {document.Annee}"
                : document.Titre
    };

    private static MilitaryTableModel ComposeChronogramme(DocumentEdition document)
    {
        // Select is lazy and runs when AddRange enumerates it, giving one narrow centred column
        // per month.
        var moisCols = MoisLettres.Select(letter => new MilitaryColumn
        {
            Header = letter,
            Star = 0.32,
            Alignement = AlignementCellule.Centre
        });

        var columns = new List<MilitaryColumn>
        {
            new() { Header = "Mission", Star = 2.2 },
            new() { Header = "Action / Tâches", Star = 2.4 }
        };
        // Column order must match the cell order built for each row: 2 code columns, then 12
        // months, then 5 trailing columns, 19 in all.
        columns.AddRange(moisCols);
        columns.AddRange(new[]
        {
            new MilitaryColumn { Header = "Indicateur", Star = 1.25 },
            new MilitaryColumn { Header = "Unité", Star = 0.7, Alignement = AlignementCellule.Centre },
            new MilitaryColumn { Header = "Cible", Star = 0.55, Alignement = AlignementCellule.Centre },
            new MilitaryColumn { Header = "MOV", Star = 1.2 },
            new MilitaryColumn { Header = "Acteurs", Star = 1.0 }
        });

        return new MilitaryTableModel
        {
            TitrePrincipal = TitreOfficiel(document),
            Columns = columns,
            Rows = BuildRows(document, ligne =>
            {
                // The mission cell uses the code minus its last segment and the task cell uses the
                // full code. For example, code "1.1.1.1." gives "1.1.1. " before Activite and
                // "1.1.1.1. " before TacheDetail.
                var cells = new List<string>
                {
                    FormatAvecCode(CodeMission(ligne.CodeHierarchique), ligne.Activite),
                    FormatAvecCode(ligne.CodeHierarchique, ligne.TacheDetail)
                };
                // Puts an "X" in each month where the line is planned and leaves the others empty.
                cells.AddRange(Mois.Select(m => ligne.EstPlanifieeEn(m) ? "X" : string.Empty));
                // A blank unit or target falls back to "Nombre" or "0/1" here. The indicator cell
                // reads the raw values, so it does not see these fallbacks.
                cells.AddRange(new[]
                {
                    FormatIndicateur(ligne),
                    string.IsNullOrWhiteSpace(ligne.UniteMesure) ? "Nombre" : ligne.UniteMesure,
                    string.IsNullOrWhiteSpace(ligne.CibleReference) ? "0/1" : ligne.CibleReference,
                    ligne.MoyensVerification,
                    ligne.StructureResponsable
                });
                return cells;
            })
        };
    }

    private static MilitaryTableModel ComposePta(DocumentEdition document)
    {
        // Ten columns, matching the ten cells built per line. T1–T4 show quarterly targets and
        // stay empty when a target is zero or less.
        var columns = new List<MilitaryColumn>
        {
            new() { Header = "Activité", Star = 2.2 },
            new() { Header = "Tâche", Star = 2.2 },
            new() { Header = "T1", Star = 0.45, Alignement = AlignementCellule.Centre },
            new() { Header = "T2", Star = 0.45, Alignement = AlignementCellule.Centre },
            new() { Header = "T3", Star = 0.45, Alignement = AlignementCellule.Centre },
            new() { Header = "T4", Star = 0.45, Alignement = AlignementCellule.Centre },
            new() { Header = "Indicateur", Star = 1.2 },
            new() { Header = "Cible", Star = 0.65, Alignement = AlignementCellule.Centre },
            new() { Header = "Structure", Star = 1.1 },
            new() { Header = "Source de fonds", Star = 1.25 }
        };

        return new MilitaryTableModel
        {
            TitrePrincipal = TitreOfficiel(document),
            Columns = columns,
            Rows = BuildRows(document, ligne => new[]
            {
                FormatAvecCode(CodeMission(ligne.CodeHierarchique), ligne.Activite),
                FormatAvecCode(ligne.CodeHierarchique, ligne.TacheDetail),
                Cible(ligne.CibleT1),
                Cible(ligne.CibleT2),
                Cible(ligne.CibleT3),
                Cible(ligne.CibleT4),
                FormatIndicateur(ligne),
                string.IsNullOrWhiteSpace(ligne.CibleReference) ? "0/1" : ligne.CibleReference,
                ligne.StructureResponsable,
                ligne.SourceFonds
            })
        };
    }

    private static MilitaryTableModel ComposeRapport(DocumentEdition document)
    {
        // Seven columns, matching the seven cells per row. Attendu and Obtenu show the period
        // results as produced by ToString.
        var columns = new List<MilitaryColumn>
        {
            new() { Header = "Mission", Star = 2.0 },
            new() { Header = "Action / Tâches", Star = 2.0 },
            new() { Header = "Indicateur / Cible", Star = 1.2, Alignement = AlignementCellule.Centre },
            new() { Header = "Attendu", Star = 0.7, Alignement = AlignementCellule.Centre },
            new() { Header = "Obtenu", Star = 0.7, Alignement = AlignementCellule.Centre },
            new() { Header = "Sources (NDS)", Star = 1.6 },
            new() { Header = "Commentaires", Star = 2.0 }
        };

        return new MilitaryTableModel
        {
            TitrePrincipal = TitreOfficiel(document),
            Columns = columns,
            Rows = BuildRows(document, ligne => new[]
            {
                FormatAvecCode(CodeMission(ligne.CodeHierarchique), ligne.Activite),
                FormatAvecCode(ligne.CodeHierarchique, ligne.TacheDetail),
                FormatIndicateurCible(ligne),
                ligne.ResultatAttenduPeriode.ToString(),
                ligne.ResultatObtenuPeriode.ToString(),
                ligne.SourceVerificationObtenue,
                CombineCommentaire(ligne)
            })
        };
    }

    /// <summary>
    /// Rows come out in the same order as document.Lines. The cells function must return as many
    /// cells as the layout has columns, because nothing here checks the count.
    /// </summary>
    private static IReadOnlyList<MilitaryTableRow> BuildRows(
        DocumentEdition document,
        Func<LigneActivitePlanifiee, IReadOnlyList<string>> cells)
    {
        var rows = new List<MilitaryTableRow>();
        string? currentGroup = null;

        foreach (var ligne in document.Lignes)
        {
            // A header is added only for a non-blank title that differs, ignoring case, from the
            // last header. A blank title leaves currentGroup unchanged, so categories A, blank, A
            // give one header, while A, B, A give three.
            if (!string.Equals(currentGroup, ligne.CategorieTitre, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(ligne.CategorieTitre))
            {
                currentGroup = ligne.CategorieTitre;
                rows.Add(new MilitaryTableRow { IsGroupHeader = true, GroupTitle = ligne.CategorieTitre });
            }

            // Every line gives exactly one data row, whether or not a header was added before it.
            rows.Add(new MilitaryTableRow { Cells = cells(ligne) });
        }

        return rows;
    }

    /// <summary>Code mission = tout sauf le dernier segment (ex. 1.1.1.1. → 1.1.1).</summary>
    public static string CodeMission(string? codeHierarchique)
    {
        // A null or blank code gives an empty string, which FormatAvecCode then treats as having
        // no code.
        if (string.IsNullOrWhiteSpace(codeHierarchique))
        {
            return string.Empty;
        }

        var trimmed = codeHierarchique.Trim().TrimEnd('.');
        var idx = trimmed.LastIndexOf('.');
        // A code with no dot, such as "3", or with only a leading dot, such as ".5", is returned
        // whole.
        return idx <= 0 ? trimmed : trimmed[..idx];
    }

    /// <summary>Code hiérarchique suivi du libellé.</summary>
    public static string FormatAvecCode(string? code, string? libelle)
    {
        var l = (libelle ?? string.Empty).Trim();
        // Trailing dots are stripped from the code so that the output has exactly one dot after
        // it.
        var c = (code ?? string.Empty).Trim().TrimEnd('.');
        if (string.IsNullOrWhiteSpace(c))
        {
            return l;
        }

        if (string.IsNullOrWhiteSpace(l))
        {
            // When the label is blank, only the code is returned, with a dot: "1.2.".
            return c + ".";
        }

        // Skips the prefix when the label already starts with the code. With code "1.2", the label
        // "1.2 Former" stays as it is and "Former" becomes "1.2. Former". A label starting with a
        // deeper code, such as "1.2.3 X", also matches the "1.2." test.
        if (l.StartsWith(c + ".", StringComparison.OrdinalIgnoreCase)
            || l.StartsWith(c + " ", StringComparison.OrdinalIgnoreCase)
            || l.Equals(c, StringComparison.OrdinalIgnoreCase))
        {
            return l;
        }

        return $"{c}. {l}";
    }

    private static string FormatIndicateur(LigneActivitePlanifiee ligne)
    {
        if (!string.IsNullOrWhiteSpace(ligne.IndicateurPerformance))
        {
            return ligne.IndicateurPerformance;
        }

        // When no indicator is set, joins the unit and the target with a dash and applies no
        // fallback, so two blank values give " — ".
        return $"{ligne.UniteMesure} — {ligne.CibleReference}";
    }

    private static string FormatIndicateurCible(LigneActivitePlanifiee ligne)
    {
        // Uses the reference target text if present; otherwise uses the annual numeric target as
        // text.
        var cible = string.IsNullOrWhiteSpace(ligne.CibleReference)
            ? ligne.CibleAnnuelle.ToString()
            : ligne.CibleReference;
        var indicateur = FormatIndicateur(ligne);
        return string.IsNullOrWhiteSpace(indicateur) ? cible : $"{indicateur} ({cible})";
    }

    /// <summary>
    /// A zero or negative quarterly target gives an empty cell.
    /// </summary>
    private static string Cible(int value) => value > 0 ? value.ToString() : string.Empty;

    private static string CombineCommentaire(LigneActivitePlanifiee ligne)
    {
        // Any status not listed here shows as "Non commencé".
        var statut = ligne.Statut switch
        {
            StatutExecution.EnCours => "En cours",
            StatutExecution.EnAttente => "En attente",
            StatutExecution.Termine => "Terminé",
            StatutExecution.Reporte => "Reporté",
            _ => "Non commencé"
        };

        if (string.IsNullOrWhiteSpace(ligne.CommentairesJustificatifs))
        {
            return statut;
        }

        // Gives, for example, "En cours. " followed by the justification text.
        return $"{statut}. {ligne.CommentairesJustificatifs}";
    }
}

/// <summary>
/// Describes one column: header text, Star weight and alignment. The alignment is the enum's
/// default value when not set.
/// </summary>
public sealed class MilitaryColumn
{
    public required string Header { get; init; }
    public required double Star { get; init; }
    public AlignementCellule Alignement { get; init; }
}

public sealed class MilitaryTableRow
{
    /// <summary>
    /// Group-header rows set IsGroupHeader and GroupTitle and keep empty Cells; data rows have
    /// Cells and an empty GroupTitle.
    /// </summary>
    public bool IsGroupHeader { get; init; }
    public string GroupTitle { get; init; } = string.Empty;
    public IReadOnlyList<string> Cells { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Returned by Compose. Its properties are init-only, so they are fixed once the model is built.
/// </summary>
public sealed class MilitaryTableModel
{
    public required string TitrePrincipal { get; init; }
    public required IReadOnlyList<MilitaryColumn> Columns { get; init; }
    public required IReadOnlyList<MilitaryTableRow> Rows { get; init; }
}
