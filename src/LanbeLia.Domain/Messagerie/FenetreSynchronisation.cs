namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Fenêtre de synchronisation avec le relais, en heure locale : relèves planifiées à intervalle
/// régulier entre <see cref="Debut"/> et <see cref="Fin"/>, et délai minimal entre deux relèves
/// pour une relève manuelle (le quota du relais est partagé par tous les postes).
/// </summary>
public sealed record FenetreSynchronisation(
    TimeOnly Debut,
    TimeOnly Fin,
    TimeSpan Intervalle,
    TimeSpan DelaiReleveManuelle)
{
    /// <summary>Relève toutes les 30 minutes de 7 h à 19 h ; 10 minutes au moins entre deux relèves manuelles.</summary>
    public static FenetreSynchronisation ParDefaut { get; } =
        new(new TimeOnly(7, 0), new TimeOnly(19, 0), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(10));

    /// <summary>
    /// Prochaine relève planifiée strictement après <paramref name="maintenant"/> (heure locale) :
    /// le créneau suivant de la journée, ou l'ouverture de la fenêtre le lendemain une fois la
    /// fenêtre du jour passée.
    /// </summary>
    public DateTime ProchaineReleve(DateTime maintenant)
    {
        DateTime jour = maintenant.Date;
        DateTime ouverture = jour + Debut.ToTimeSpan();
        DateTime fermeture = jour + Fin.ToTimeSpan();

        if (maintenant < ouverture)
            return ouverture;

        // Intervalle nul ou négatif : une seule relève, à l'ouverture.
        if (Intervalle > TimeSpan.Zero)
        {
            long creneaux = (maintenant - ouverture).Ticks / Intervalle.Ticks + 1;
            DateTime suivante = ouverture + TimeSpan.FromTicks(creneaux * Intervalle.Ticks);
            if (suivante <= fermeture)
                return suivante;
        }

        return ouverture.AddDays(1);
    }

    /// <summary>
    /// Attente restante avant qu'une relève manuelle soit admise : nulle sans relève antérieure
    /// ou une fois le délai écoulé depuis <paramref name="derniereReleve"/> (heure locale).
    /// </summary>
    public TimeSpan DelaiAvantReleveManuelle(DateTime? derniereReleve, DateTime maintenant)
    {
        if (derniereReleve is not { } derniere)
            return TimeSpan.Zero;

        // Une dernière relève datée dans le futur (horloge reculée) n'impose jamais plus que le délai.
        TimeSpan restant = derniere + DelaiReleveManuelle - maintenant;
        if (restant > DelaiReleveManuelle)
            return DelaiReleveManuelle;
        return restant > TimeSpan.Zero ? restant : TimeSpan.Zero;
    }
}
