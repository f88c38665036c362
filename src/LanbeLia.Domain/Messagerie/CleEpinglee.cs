namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Clés publiques d'un correspondant épinglées à la première vue (T.O.F.U.), par compte local
/// (table ClesEpinglees). Une clé différente publiée ensuite n'écrase jamais l'épinglée : elle
/// attend dans les colonnes Nouvelle* que l'utilisateur l'accepte.
/// </summary>
public sealed class CleEpinglee
{
    public Guid CompteId { get; set; }
    public string UtilisateurId { get; set; } = string.Empty;
    public byte[] ChiffrementSpki { get; set; } = [];
    public byte[] SignatureSpki { get; set; } = [];

    /// <summary>Empreinte des clés épinglées (64 caractères au plus).</summary>
    public string Empreinte { get; set; } = string.Empty;

    /// <summary>Première vue des clés, en UTC.</summary>
    public DateTime DatePremiereVue { get; set; }

    /// <summary>Vrai une fois une nouvelle clé acceptée par l'utilisateur.</summary>
    public bool EstVerifiee { get; set; }

    public byte[]? NouvelleChiffrementSpki { get; set; }
    public byte[]? NouvelleSignatureSpki { get; set; }

    /// <summary>
    /// Non stocké : vrai tant qu'une nouvelle clé attend d'être acceptée. La clé en conflit ne sert
    /// ni à chiffrer ni à vérifier.
    /// </summary>
    public bool EstEnConflit => NouvelleChiffrementSpki is not null || NouvelleSignatureSpki is not null;
}
