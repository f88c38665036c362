using System.Text.Json;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Application.Messagerie;

/// <summary>Envoi préparé hors-ligne, en file d'attente : le message et ses pièces jointes,
/// sérialisables pour être rejoués plus tard.</summary>
internal sealed record EnvoiEnAttente(
    MessageChiffre Message,
    IReadOnlyList<BlocsPieceJointe> PiecesJointes)
{
    /// <summary>
    /// Output is UTF-8 JSON of the whole record, read back by Lire.
    /// </summary>
    public byte[] Serialiser() => JsonSerializer.SerializeToUtf8Bytes(this);

    /// <summary>
    /// A JSON null yields null here; it becomes a JsonException, so callers never receive null.
    /// </summary>
    public static EnvoiEnAttente Lire(byte[] octets) =>
        JsonSerializer.Deserialize<EnvoiEnAttente>(octets)
        ?? throw new JsonException("Envoi en attente vide.");
}
