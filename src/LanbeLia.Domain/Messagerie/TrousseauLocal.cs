namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Trousseau de la messagerie d'un compte sur ce poste (table Trousseaux) : clés privées et clé de
/// secours protégées localement, clés publiques en clair.
/// </summary>
public sealed class TrousseauLocal
{
    public Guid CompteId { get; set; }
    public string UtilisateurId { get; set; } = string.Empty;
    public byte[] ChiffrementPrivProtege { get; set; } = [];
    public byte[] SignaturePrivProtege { get; set; } = [];
    public byte[] CleSecoursProtegee { get; set; } = [];
    public byte[] ChiffrementSpki { get; set; } = [];
    public byte[] SignatureSpki { get; set; } = [];

    /// <summary>Date d'activation, en UTC.</summary>
    public DateTime DateCreation { get; set; }
}
