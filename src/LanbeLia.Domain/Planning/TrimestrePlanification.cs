/*
 * Maps months to quarters and checks that per-quarter targets agree with the planned months.
 * TrimestreOf buckets a month by its enum value. Both derivation overloads turn a month set, or
 * its serialized string via MoisPlanifiesCodec.Deserialize, into a 0/1 flag per quarter.
 * EstIncoherent compares the same month-to-quarter test against the given targets, and
 * MessageIncoherence wraps that test in a message.
 */
using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Planning;

/// <summary>
/// Dérivation déterministe mois (J..D) → trimestres (T1..T4) pour la synchronisation PTA “Planification et suivi”.
/// </summary>
public static class TrimestrePlanification
{
    /// <summary>
    /// Buckets by numeric value, so 7 gives 3, and any value above 9, even one past 12, gives 4.
    /// </summary>
    public static int TrimestreOf(PeriodiciteMois mois) => (int)mois switch
    {
        <= 3 => 1,
        <= 6 => 2,
        <= 9 => 3,
        _ => 4,
    };

    public static IReadOnlyList<PeriodiciteMois> MoisDuTrimestre(int trimestre) => trimestre switch
    {
        1 => [PeriodiciteMois.Jan, PeriodiciteMois.Fev, PeriodiciteMois.Mar],
        2 => [PeriodiciteMois.Avr, PeriodiciteMois.Mai, PeriodiciteMois.Juin],
        3 => [PeriodiciteMois.Juil, PeriodiciteMois.Aout, PeriodiciteMois.Sep],
        4 => [PeriodiciteMois.Oct, PeriodiciteMois.Nov, PeriodiciteMois.Dec],
        _ => throw new ArgumentOutOfRangeException(nameof(trimestre), "Trimestre attendu : 1–4."),
    };

    public static (int T1, int T2, int T3, int T4) DeriverCiblesDepuisMois(IEnumerable<PeriodiciteMois> mois)
    {
        var set = mois.ToHashSet();
        // A flag is 1 when at least one month lands in that quarter, so month values 2 and 9 give
        // (1,0,1,0).
        return (
            set.Any(m => TrimestreOf(m) == 1) ? 1 : 0,
            set.Any(m => TrimestreOf(m) == 2) ? 1 : 0,
            set.Any(m => TrimestreOf(m) == 3) ? 1 : 0,
            set.Any(m => TrimestreOf(m) == 4) ? 1 : 0);
    }

    public static (int T1, int T2, int T3, int T4) DeriverCiblesDepuisMois(string? moisPlanifies) =>
        DeriverCiblesDepuisMois(MoisPlanifiesCodec.Deserialize(moisPlanifies));

    public static bool EstIncoherent(
        IReadOnlyCollection<PeriodiciteMois> mois, int cibleT1, int cibleT2, int cibleT3, int cibleT4)
    {
        // An empty month selection, or all targets at zero or below, counts as not yet filled in
        // and is never reported.
        if (mois.Count == 0)
            return false;

        var cibles = new[] { cibleT1, cibleT2, cibleT3, cibleT4 };
        if (!cibles.Any(c => c > 0))
            return false;

        for (var t = 1; t <= 4; t++)
        {
            var moisTrimestre = mois.Any(m => TrimestreOf(m) == t);
            var cible = cibles[t - 1] > 0;
            // A mismatch in either direction counts: months in a quarter with no target, or a
            // positive target with no month.
            if (moisTrimestre != cible)
                return true;
        }

        return false;
    }

    public static string? MessageIncoherence(
        IReadOnlyCollection<PeriodiciteMois> mois, int cibleT1, int cibleT2, int cibleT3, int cibleT4)
    {
        if (!EstIncoherent(mois, cibleT1, cibleT2, cibleT3, cibleT4))
            return null;

        return "Incohérence PTA / Chronogramme : les trimestres (T1–T4) ne correspondent pas aux mois cochés.";
    }
}
