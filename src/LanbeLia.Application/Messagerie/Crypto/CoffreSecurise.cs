/*
 * Declares two positional records: ciphertext with its nonce, version and derivation iteration
 * count, and a recovery key held as bytes and text.
 */
namespace LanbeLia.Application.Messagerie.Crypto;

public sealed record CoffreScelle(int Version, int IterationsDerivation, byte[] Nonce, byte[] Chiffre);
public sealed record CleSecoursGeneree(byte[] Octets, string Texte);
