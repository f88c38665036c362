namespace LanbeLia.Domain.Enums;

/// <summary>Accréditations attribuées à un compte : ensemble combinable (drapeaux binaires).</summary>
[Flags]
public enum Accreditations
{
    /// <summary>
    /// Zero means no right at all; testing a flag with HasFlag(Aucune) is always true, so check
    /// bits explicitly.
    /// </summary>
    Aucune = 0,
    /// <summary>Lecture et écriture de la planification annuelle.</summary>
    Planification = 1 << 0,
    /// <summary>Consultation et usage de la messagerie.</summary>
    Messagerie = 1 << 1,
    /// <summary>Consultation de l'annuaire.</summary>
    Annuaire = 1 << 2,
    /// <summary>Gestion des comptes des autres (promotion / rétrogradation).</summary>
    Administration = 1 << 3,
    /// <summary>
    /// Union of every individual flag; a new flag must be added here too or Toutes stops granting
    /// it.
    /// </summary>
    Toutes = Planification | Messagerie | Annuaire | Administration
}
