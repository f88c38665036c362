namespace LanbeLia.Application.Messagerie.Crypto;

/// <summary>
/// Paire de clés privées du destinataire, extraite d'une sauvegarde de
/// trousseau. Les deux valeurs sont des blobs PKCS#8
/// immuables ; la charge utile en clair qu'elles déverrouillent n'est jamais
/// conservée — elle vit uniquement le temps du traitement, en mémoire.
/// </summary>
public sealed record TrousseauPrive(
    byte[] ChiffrementPkcs8,
    byte[] SignaturePkcs8);
