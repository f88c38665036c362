using System.Security.Cryptography;

namespace LanbeLia.Application.Messagerie.Crypto;

/// <summary>
/// Pièces jointes par blocs indépendants ; la somme globale du fichier en clair sert
/// d'assurance de bout en bout.
/// </summary>
public interface IChiffrementPiecesJointes
{
    /// <summary>
    /// Block size sets how the file is split; each block is encrypted on its own.
    /// </summary>
    PieceJointeChiffree Chiffrer(ReadOnlySpan<byte> contenu, int tailleBloc);

    /// <summary>
    /// Blocks must come in order; the content is checked against the expected digest before it is
    /// returned.
    /// </summary>
    byte[] Dechiffrer(
        Guid id,
        byte[] cle,
        IReadOnlyList<byte[]> blocs,
        byte[] empreinteAttendue);
}
