using System.Security.Cryptography;

namespace LanbeLia.Application.Messagerie.Crypto;

/// <summary>Destinataire d'un message et ses clés publiques.</summary>
/// <param name="UtilisateurId">Identifiant de l'utilisateur destinataire.</param>
/// <param name="Cles">Clés publiques du destinataire.</param>
public sealed record DestinataireCle(string UtilisateurId, ClesPubliques Cles);

/// <summary>Une enveloppe de clé, une par destinataire.</summary>
/// <param name="DestinataireId">Identifiant du destinataire.</param>
/// <param name="Nonce">Nonce d'enveloppement de la clé de contenu.</param>
/// <param name="CleChiffree">Clé de contenu, chiffrée pour ce destinataire.</param>
public sealed record CleEnveloppee(string DestinataireId, byte[] Nonce, byte[] CleChiffree);

/// <summary>Message en clair destiné à un ou plusieurs destinataires chiffrés.</summary>
/// <param name="MessageId">Identifiant du message.</param>
/// <param name="ExpediteurId">Identifiant de l'expéditeur.</param>
/// <param name="CreeLe">Date de création.</param>
/// <param name="Charge">Charge utile en octets.</param>
public sealed record MessageAChiffrer(
    string MessageId,
    string ExpediteurId,
    DateTimeOffset CreeLe,
    byte[] Charge);

/// <summary>Message chiffré prêt à transmettre, avec une enveloppe par destinataire.</summary>
/// <param name="VersionProtocole">Version du protocole de chiffrement.</param>
/// <param name="MessageId">Identifiant du message.</param>
/// <param name="ExpediteurId">Identifiant de l'expéditeur.</param>
/// <param name="CreeLe">Date de création.</param>
/// <param name="ClePubliqueEphemere">Clé publique éphémère.</param>
/// <param name="Nonce">Nonce de chiffrement du contenu.</param>
/// <param name="Chiffre">Contenu chiffré.</param>
/// <param name="Engagement">Engagement sur la clé de contenu.</param>
/// <param name="Enveloppes">Une enveloppe par destinataire.</param>
/// <param name="Signature">Signature du message.</param>
public sealed record MessageChiffre(
    int VersionProtocole,
    string MessageId,
    string ExpediteurId,
    DateTimeOffset CreeLe,
    byte[] ClePubliqueEphemere,
    byte[] Nonce,
    byte[] Chiffre,
    byte[] Engagement,
    IReadOnlyList<CleEnveloppee> Enveloppes,
    byte[] Signature)
{
    /// <summary>Identifiants des destinataires dans l'ordre des enveloppes.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public IEnumerable<string> Destinataires => Enveloppes.Select(e => e.DestinataireId);
}

/// <summary>Pièce jointe chiffrée en blocs.</summary>
/// <param name="Id">Identifiant de la pièce jointe.</param>
/// <param name="Cle">Clé enveloppée, ou <c>null</c>.</param>
/// <param name="Taille">Taille en clair, en octets.</param>
/// <param name="Empreinte">Empreinte du contenu en clair.</param>
/// <param name="Blocs">Blocs chiffrés.</param>
public sealed record PieceJointeChiffree(
    Guid Id,
    byte[]? Cle,
    long Taille,
    byte[] Empreinte,
    IReadOnlyList<byte[]> Blocs);

/// <summary>Secrets dérivés : mot de passe distant et clé du coffre local.</summary>
/// <param name="MotDePasseDistant">Mot de passe à utiliser dans le compte distant.</param>
/// <param name="CleCoffre">Clé du coffre local, distincte du mot de passe distant.</param>
public sealed record SecretsDerives(string MotDePasseDistant, byte[] CleCoffre);
