namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Fiche de l'annuaire en cache sur le poste (table Annuaire), une par utilisateur ; les clés
/// publiques restent nulles tant que l'utilisateur n'a pas activé sa messagerie.
/// </summary>
public sealed class FicheAnnuaireLocale
{
    public string UtilisateurId { get; set; } = string.Empty;
    public Guid? CompteId { get; set; }
    public string NomAffiche { get; set; } = string.Empty;
    public string? Grade { get; set; }
    public Guid PosteId { get; set; }
    public bool EstActif { get; set; }
    public byte[]? ChiffrementSpki { get; set; }
    public byte[]? SignatureSpki { get; set; }

    /// <summary>Dernière mise à jour de la fiche sur l'annuaire distant, en UTC.</summary>
    public DateTime MajLe { get; set; }
}
