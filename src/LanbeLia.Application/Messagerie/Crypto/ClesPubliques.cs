namespace LanbeLia.Application.Messagerie.Crypto;

/// <summary>
/// Clés publiques d'un utilisateur, en SubjectPublicKeyInfo (SPKI, X.509).
/// </summary>
public sealed record ClesPubliques(
    byte[] ChiffrementSpki,
    byte[] SignatureSpki);
