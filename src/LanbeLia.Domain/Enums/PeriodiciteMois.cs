namespace LanbeLia.Domain.Enums;

/// <summary>Mois de la grille de périodicité des chronogrammes et PTA.</summary>
public enum PeriodiciteMois
{
    /// <summary>
    /// Starts at 1 so a cast from a month number (1 to 12) maps directly; 0 is not a member.
    /// </summary>
    Jan = 1,
    Fev,
    Mar,
    Avr,
    Mai,
    Juin,
    Juil,
    Aout,
    Sep,
    Oct,
    Nov,
    Dec
}
