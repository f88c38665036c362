namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// État de relève d'un compte (table EtatsReleve) : curseurs de relève, dernière relève réussie,
/// consommation d'envoi du jour et version de l'organigramme commun importée.
/// </summary>
public sealed class EtatReleve
{
    public Guid CompteId { get; set; }

    /// <summary>Dépôt le plus récent des messages relevés ; nul avant la première relève.</summary>
    public DateTimeOffset? CurseurMessages { get; set; }

    /// <summary>Dépôt le plus récent des accusés relevés.</summary>
    public DateTimeOffset? CurseurAccuses { get; set; }

    /// <summary>Dernière relève réussie, en UTC.</summary>
    public DateTime? DerniereReleve { get; set; }

    /// <summary>Jour local auquel s'appliquent les deux compteurs d'envoi.</summary>
    public DateOnly JourConsommation { get; set; }

    public int MessagesEnvoyesJour { get; set; }
    public long OctetsEnvoyesJour { get; set; }
    public long VersionOrganigramme { get; set; }
}
