using System.Text;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Enums;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Un compte du pair visible par l'app (pour ouvrir un fil).
/// </summary>
public sealed record CompteEnLigneDto(
    Guid CompteId, string Identifiant, string NomAffiche, string Grade,
    Guid PosteId, NiveauAdministration NiveauAdministration, Accreditations Accreditations);

/// <summary>Les blocs d'une pièce jointe découpée (une ligne par bloc).</summary>
public sealed record BlocsPieceJointe(Guid PieceJointeId, IReadOnlyList<byte[]> Blocs);

/// <summary>
/// Un message d'annuaire : l'enveloppe chiffrée + quand le relais l'a
/// reçu.
/// </summary>
public sealed record MessageDistant(MessageChiffre Message, DateTimeOffset DeposeLe);

/// <summary>
/// Un accusé de réception (distribué) ou de lecture, signé par le
/// destinataire.
/// </summary>
public sealed record AccuseDistant(
    string MessageId,
    string ExpediteurId,
    string DestinataireId,
    TypeAccuse Type,
    DateTimeOffset Le,
    byte[] Signature)
{
    /// <summary>Les octets signés (l'ordre des champs ne varie jamais).</summary>
    public byte[] DonneesASigner()
    {
        // Signer and verifier must both encode with UTF-8.
        // The enum is written by its name, so renaming a TypeAccuse member changes the signed
        // bytes. The time is in Unix milliseconds, dropping the offset and sub-millisecond ticks
        // (1.5 s after the epoch gives 1500).
        return Encoding.UTF8.GetBytes($"PAC-ACK-v1|{MessageId}|{ExpediteurId}|{DestinataireId}|{Type}|{Le.ToUnixTimeMilliseconds()}");
    }
}
