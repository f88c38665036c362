/*
 * Converts a message payload to UTF-8 JSON bytes and back, and converts an attached task to a JSON
 * string and back. All four conversions share one options instance, so each reader accepts exactly
 * what its matching writer produces.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Charge utile qui transporte un message : objet, corps, métadonnées, détail des
/// destinataires, pièces jointes et tâche éventuelle.
/// </summary>
public sealed record ChargeMessage(
    string                                     Objet,
    string                                     Corps,
    TypeMessage                                Type,
    Precedence                                 Precedence,
    Classification                             Classification,
    DateOnly?                                  EcheanceReponse,
    string?                                    ConversationId,
    string?                                    ReponseAMessageId,
    string                                     ExpediteurNom,
    string                                     ExpediteurPosteCode,
    IReadOnlyList<ChargeDestinataire>          Destinataires,
    IReadOnlyList<ChargePieceJointe>?          PiecesJointes,
    TacheJointeDto?                            Tache)
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively, and enums
    /// travel as their member names, so renaming an enum member breaks reading stored payloads.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    public byte[] Serialiser() => JsonSerializer.SerializeToUtf8Bytes(this, Options);

    /// <summary>
    /// A JSON literal null deserializes to null and is turned into a JsonException here. Malformed
    /// bytes throw from the deserializer itself.
    /// </summary>
    public static ChargeMessage Lire(byte[] octets) =>
        JsonSerializer.Deserialize<ChargeMessage>(octets, Options)
        ?? throw new JsonException("Charge de message vide.");

    /// <summary>La fiche de tâche d'un message, sous forme de chaîne JSON.</summary>
    public static string SerialiserTache(TacheJointeDto tache) => JsonSerializer.Serialize(tache, Options);

    /// <summary>
    /// Null, empty or whitespace-only text returns null without parsing. The JSON text "null" also
    /// yields null.
    /// </summary>
    public static TacheJointeDto? LireTache(string? json) =>
        string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<TacheJointeDto>(json, Options);
}
