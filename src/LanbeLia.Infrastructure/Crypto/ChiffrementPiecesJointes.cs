using System.Buffers.Binary;
using System.Security.Cryptography;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>
/// Chiffrement par blocs servant les pièces jointes volumineuses.
///
/// <para>Le contenu est coupé en blocs de taille fixe (512 Kio par défaut) ; chaque bloc est
/// chiffré en AES-256-GCM sous la clé aléatoire de la <b>pièce jointe</b> et sous un nonce dérivé
/// de son index. Le nonce n'est <b>jamais stocké</b> : le nonce d'un bloc est son index sur
/// 12 octets, big-endian — sans collision, puisque chaque pièce a sa propre clé aléatoire.</para>
///
/// <para>Les <b>données associées</b> de chaque bloc engagent l'identifiant de la pièce, son
/// index et le nombre total de blocs (« PAC-PJ-v1|id|i|N ») : un bloc réordonné, déplacé dans
/// une autre pièce jointe, ou une liste amputée échoue au déchiffrement.</para>
/// </summary>
public sealed class ChiffrementPiecesJointes : IChiffrementPiecesJointes
{
    /// <summary>Taille d’un bloc chiffré, par défaut.</summary>
    public const int TailleBlocParDefaut = 512 * 1024;

    /// <summary>Plancher : en deçà, les tags d’authentification pèsent trop lourd.</summary>
    private const int TailleBlocMinimale = 1024;

    public PieceJointeChiffree Chiffrer(ReadOnlySpan<byte> contenu, int tailleBloc)
    {
        // The size is checked before any key is drawn; anything under 1024 bytes throws
        // ArgumentOutOfRangeException.
        ArgumentOutOfRangeException.ThrowIfLessThan(tailleBloc, TailleBlocMinimale);

        var id = Guid.NewGuid();
        var cle = RandomNumberGenerator.GetBytes(AesGcmOutils.TailleCle);

        // Toujours au moins un bloc : une pièce jointe vide se représente.
        var nombreBlocs = Math.Max(1, (contenu.Length + tailleBloc - 1) / tailleBloc);
        var blocs = new List<byte[]>(nombreBlocs);

        for (var i = 0; i < nombreBlocs; i++)
        {
            var debut = i * tailleBloc;
            // The last block takes the remainder, and for empty content it is a zero-length slice
            // starting at 0.
            var tranche = contenu.Slice(debut, Math.Min(tailleBloc, contenu.Length - debut));
            // The total block count goes into every block's associated data, so it must be known
            // before the first block is encrypted.
            blocs.Add(AesGcmOutils.Chiffrer(cle, Nonce(i), tranche, DonneesAssociees(id, i, nombreBlocs)));
        }

        // The hash covers the whole plaintext and is checked again after reassembly in Dechiffrer.
        return new PieceJointeChiffree(id, cle, contenu.Length, SHA256.HashData(contenu), blocs);
    }

    /// <summary>
    /// Re-vérifie chaque tag et l'empreinte du contenu assemblé ; toute défaillance se traduit par la
    /// même <see cref="EchecCryptographiqueException"/>.
    /// </summary>
    public byte[] Dechiffrer(Guid id, byte[] cle, IReadOnlyList<byte[]> blocs, byte[] empreinteAttendue)
    {
        ArgumentNullException.ThrowIfNull(cle);
        ArgumentNullException.ThrowIfNull(blocs);
        ArgumentNullException.ThrowIfNull(empreinteAttendue);

        // An empty list is refused here, because Chiffrer never produces zero blocks.
        if (blocs.Count == 0 || blocs.Any(b => b is null))
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.PieceJointeIncomplete);
        }

        using var assemble = new MemoryStream();
        try
        {
            for (var i = 0; i < blocs.Count; i++)
            {
                // The index and total come from the received list, so a reordered, missing or
                // extra block changes the nonce or associated data and the tag fails.
                assemble.Write(AesGcmOutils.Dechiffrer(cle, Nonce(i), blocs[i],
                    DonneesAssociees(id, i, blocs.Count)));
            }
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.PieceJointeIncomplete, e);
        }

        var clair = assemble.ToArray();
        // The comparison runs in fixed time, and an expected hash of the wrong length also fails
        // here.
        if (!CryptographicOperations.FixedTimeEquals(SHA256.HashData(clair), empreinteAttendue))
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.PieceJointeIncomplete);
        }

        return clair;
    }

    private static byte[] Nonce(int index)
    {
        var nonce = new byte[AesGcmOutils.TailleNonce];
        // The index fills the last 8 of the 12 bytes and the first 4 stay zero; index 1 gives
        // 00…00 01.
        BinaryPrimitives.WriteInt64BigEndian(nonce.AsSpan(4), index);
        return nonce;
    }

    private static byte[] DonneesAssociees(Guid id, int index, int total) =>
        AesGcmOutils.Texte($"PAC-PJ-v1|{id:N}|{index}|{total}");
}
