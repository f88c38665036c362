namespace LanbeLia.Application.Messagerie.Crypto;

/// <summary>
/// Résultat de la génération d'un nouveau trousseau : les clés privées à
/// protéger ensuite dans une sauvegarde .ptrans et la carte des
/// clés publiques à enregistrer.
/// </summary>
public sealed record TrousseauGenere(
    TrousseauPrive Prive,
    ClesPubliques Publiques);
