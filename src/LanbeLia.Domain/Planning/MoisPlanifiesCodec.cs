using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Planning;

/// <summary>
/// Sérialisation persistante des mois planifiés, partagée par la grille mensuelle de la fiche activité
/// et le chronogramme annuel (initiales des mois séparées par des virgules, ex. <c>J,F,M</c>).
/// </summary>
public static class MoisPlanifiesCodec
{
    /// <summary>
    /// The labels repeat (J, M, A), so a label alone does not identify a month; position in this
    /// array does.
    /// </summary>
    private static readonly string[] AnnualLabels = TousLesMois.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public const string TousLesMois = "J,F,M,A,M,J,J,A,S,O,N,D";

    public static string Serialize(IEnumerable<PeriodiciteMois> mois)
    {
        var set = mois.ToHashSet();
        if (set.Count == 0)
            return string.Empty;

        // A full year is written as the fixed constant rather than joined labels, and both produce
        // the same text.
        if (Enum.GetValues<PeriodiciteMois>().All(set.Contains))
            return TousLesMois;

        // Index + 1 maps position to the enum, which assumes the months are numbered 1 to 12 in
        // calendar order. The initials repeat, so every slot is written ("-" for a month left out).
        return string.Join(',', AnnualLabels.Select((label, index) => set.Contains((PeriodiciteMois)(index + 1)) ? label : "-"));
    }

    public static HashSet<PeriodiciteMois> Deserialize(string? moisPlanifies)
    {
        var result = new HashSet<PeriodiciteMois>();
        if (string.IsNullOrWhiteSpace(moisPlanifies))
            return result;

        // Tous les mois, espaces ignorés.
        if (moisPlanifies.Replace(" ", string.Empty).Equals(TousLesMois, StringComparison.OrdinalIgnoreCase))
        {
            foreach (PeriodiciteMois m in Enum.GetValues<PeriodiciteMois>())
                result.Add(m);
            return result;
        }

        // With exactly twelve tokens the string is positional, one slot per month, and any token
        // other than "-" marks that month regardless of its text.
        var tokens = moisPlanifies.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length == AnnualLabels.Length)
        {
            for (var i = 0; i < AnnualLabels.Length; i++)
            {
                if (tokens[i] != "-")
                    result.Add((PeriodiciteMois)(i + 1));
            }
            return result;
        }

        // Otherwise tokens are matched in order against the calendar, so "J,A" gives January then
        // April; a token that matches no remaining label stops all further matching.
        var tokenIndex = 0;
        for (var monthIndex = 0; monthIndex < AnnualLabels.Length && tokenIndex < tokens.Length; monthIndex++)
        {
            if (tokens[tokenIndex].Equals(AnnualLabels[monthIndex], StringComparison.OrdinalIgnoreCase))
            {
                result.Add((PeriodiciteMois)(monthIndex + 1));
                tokenIndex++;
            }
        }

        return result;
    }
}
