using System.Security.Cryptography;
using System.Text;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>
/// Mise en œuvre des primitives cryptographiques de la messagerie chiffrée.
/// Courbe P-256, ECDH pour l'enveloppe de clés, ECDSA pour la signature,
/// AES-256-GCM pour les charges chiffrées.
/// </summary>
public sealed class CryptoMessagerie : ICryptoMessagerie
{
    /// <remarks>Le numéro est dans le message : toute migration le change, sans ambiguïté.</remarks>
    public const int Version = 1;

    /// <summary>
    /// Every key pair, ephemeral key and imported key uses P-256; the 64-byte signature size and
    /// the key checks assume this curve.
    /// </summary>
    private static readonly ECCurve Courbe = ECCurve.NamedCurves.nistP256;

    // Mots porteurs de la dérivation : une valeur constante pour toujours, sous peine de
    // rendre indéchiffrables les messages déjà émis.
    private static readonly byte[] InfoKek = "PAC-KEK-v1|"u8.ToArray();
    /// <summary>
    /// Each info label separates one derivation from another on the same content key, so the
    /// encryption key and the commitment never coincide.
    /// </summary>
    private static readonly byte[] InfoChiffrement = "PAC-ENC-v1"u8.ToArray();
    private static readonly byte[] InfoEngagement = "PAC-COMMIT-v1"u8.ToArray();
    private static readonly byte[] PrefixeEmpreinte = "PAC-EMPREINTE-v1"u8.ToArray();

    /// <summary>
    /// P1363 signatures are r followed by s, 32 bytes each on P-256, so any other length is
    /// rejected before verification.
    /// </summary>
    private const int TailleSignature = 64;   // P-256 : r et s sur 32 octets.
    private const int TailleSpkiMax = 256;
    /// <summary>
    /// Both encryption and decryption enforce this limit, so a received message can never demand
    /// more than 200 envelope checks.
    /// </summary>
    private const int EnveloppesMax = 200;    // Nombre maximal de destinataires d'un message.

    /// <inheritdoc />
    public int VersionProtocole => Version;

    /// <inheritdoc />
    public TrousseauGenere GenererTrousseau()
    {
        // The exchange pair and the signing pair are distinct keys; a private key is never used
        // for both ECDH and ECDSA.
        using var echange = ECDiffieHellman.Create(Courbe); // génère aussi une clé privée neuve
        using var signature = ECDsa.Create(Courbe);

        var privee = new TrousseauPrive(
            echange.ExportPkcs8PrivateKey(),
            signature.ExportPkcs8PrivateKey());
        var publiques = new ClesPubliques(
            echange.ExportSubjectPublicKeyInfo(),
            signature.ExportSubjectPublicKeyInfo());

        return new TrousseauGenere(privee, publiques);
    }

    /// <inheritdoc />
    public ClesPubliques ClesPubliquesDe(TrousseauPrive trousseau)
    {
        ArgumentNullException.ThrowIfNull(trousseau);

        using var echange = ClesEc.EcdhPrivee(trousseau.ChiffrementPkcs8);
        using var signature = ClesEc.EcdsaPrivee(trousseau.SignaturePkcs8);

        return new ClesPubliques(
            echange.ExportSubjectPublicKeyInfo(),
            signature.ExportSubjectPublicKeyInfo());
    }

    /// <inheritdoc />
    public MessageChiffre Chiffrer(
        MessageAChiffrer message,
        TrousseauPrive expediteur,
        IReadOnlyList<DestinataireCle> destinataires)
    {
        ArgumentNullException.ThrowIfNull(message);
        ArgumentNullException.ThrowIfNull(expediteur);
        // The payload is checked before the identifiers because the AES-GCM call below reads it
        // directly.
        ArgumentNullException.ThrowIfNull(message.Charge);

        ClesEc.VerifierIdentifiant(message.MessageId, nameof(message));
        ClesEc.VerifierIdentifiant(message.ExpediteurId, nameof(message));
        VerifierDestinataires(destinataires);

        // La clé de contenu ne quittera jamais le message sous forme claire : chaque
        // destinataire la reçoit chiffrée dans son enveloppe.
        byte[] cleContenu = RandomNumberGenerator.GetBytes(AesGcmOutils.TailleCle);
        // The AES key is derived rather than using the content key itself, so the same 32 random
        // bytes also yield an independent commitment.
        byte[] cleChiffrement = Deriver(cleContenu, InfoChiffrement);

        try
        {
            byte[] nonce = RandomNumberGenerator.GetBytes(AesGcmOutils.TailleNonce);
            byte[] chiffre = AesGcmOutils.Chiffrer(
                cleChiffrement, nonce, message.Charge,
                DonneesAssociees(message.MessageId, message.ExpediteurId, message.CreeLe));

            // One ephemeral key serves every recipient; messageId and the recipient id in the HKDF
            // info still give each envelope a distinct KEK.
            using var ephemere = ECDiffieHellman.Create(Courbe);
            byte[] ephemerePublique = ephemere.ExportSubjectPublicKeyInfo();

            var enveloppes = destinataires
                .Select(d => Envelopper(ephemere, ephemerePublique, d, message.MessageId, cleContenu))
                .ToList();

            // The signature field starts empty because DonneesASigner never reads it, so signing
            // and verifying encode the same bytes.
            var sansSignature = new MessageChiffre(
                Version,
                message.MessageId,
                message.ExpediteurId,
                message.CreeLe,
                ephemerePublique,
                nonce,
                chiffre,
                Deriver(cleContenu, InfoEngagement),
                enveloppes,
                Signature: []);

            // La signature porte sur l'ensemble du message : engager d'abord les enveloppes,
            // sinon on pourrait en intercaler une après coup sans invalider la signature.
            byte[] signature = Signer(expediteur.SignaturePkcs8, DonneesASigner(sansSignature));

            return sansSignature with { Signature = signature };
        }
        finally
        {
            // Both keys are wiped even when wrapping or signing throws, for example on a malformed
            // recipient key.
            CryptographicOperations.ZeroMemory(cleContenu);
            CryptographicOperations.ZeroMemory(cleChiffrement);
        }
    }

    /// <inheritdoc />
    public byte[] Dechiffrer(
        MessageChiffre message,
        string destinataireId,
        TrousseauPrive destinataire,
        ClesPubliques expediteur)
    {
        ArgumentNullException.ThrowIfNull(message);
        ArgumentNullException.ThrowIfNull(destinataire);
        ArgumentNullException.ThrowIfNull(expediteur);

        // Version is checked first so that a newer format surfaces as VersionNonSupportee and not as a
        // format error.
        if (message.VersionProtocole != Version)
            throw new EchecCryptographiqueException(MotifEchecCrypto.VersionNonSupportee);
        if (!FormeValide(message))
            throw new EchecCryptographiqueException(MotifEchecCrypto.ContenuAltere);

        // Authentifier AVANT d'ouvrir l'enveloppe : le serveur relaie des octets, il ne
        // signe rien ; c'est ici que se décide l'identité de l'expéditeur.
        if (!SignatureValide(expediteur.SignatureSpki, DonneesASigner(message), message.Signature))
            throw new EchecCryptographiqueException(MotifEchecCrypto.SignatureInvalide);

        // Ids are matched with ordinal comparison, the same rule used for the duplicate check and
        // the signed ordering.
        CleEnveloppee? enveloppe = message.Enveloppes.FirstOrDefault(
            e => string.Equals(e.DestinataireId, destinataireId, StringComparison.Ordinal));
        if (enveloppe is null)
            throw new EchecCryptographiqueException(MotifEchecCrypto.NonDestinataire);

        try
        {
            return DechiffrerContenu(message, enveloppe, destinataire);
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            // Decryption failures are collapsed into one ContenuAltere reason, so callers cannot tell a
            // bad envelope from a bad ciphertext.
            throw new EchecCryptographiqueException(MotifEchecCrypto.ContenuAltere, e);
        }
    }

    private static byte[] DechiffrerContenu(
        MessageChiffre message, CleEnveloppee enveloppe, TrousseauPrive destinataire)
    {
        byte[] cleContenu = OuvrirEnveloppe(message, enveloppe, destinataire);
        // Deriving the commitment with the same label as in Chiffrer means a wrapped key from
        // another message gives a different value.
        byte[] engagement = Deriver(cleContenu, InfoEngagement);
        byte[] cleChiffrement = Deriver(cleContenu, InfoChiffrement);

        try
        {
            // L'engagement relie toutes les enveloppes au contenu : un serveur ne peut pas
            // rejouer ici une enveloppe valable pour un autre message.
            if (!CryptographicOperations.FixedTimeEquals(engagement, message.Engagement))
                throw new CryptographicException("Engagement de clé différent.");

            // The associated data repeats the id, sender and timestamp, so changing any of them
            // makes the GCM tag check fail.
            return AesGcmOutils.Dechiffrer(
                cleChiffrement, message.Nonce, message.Chiffre,
                DonneesAssociees(message.MessageId, message.ExpediteurId, message.CreeLe));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(cleContenu);
            CryptographicOperations.ZeroMemory(cleChiffrement);
        }
    }

    /// <inheritdoc />
    public byte[] Signer(TrousseauPrive trousseau, byte[] donnees)
    {
        ArgumentNullException.ThrowIfNull(trousseau);
        ArgumentNullException.ThrowIfNull(donnees);
        return Signer(trousseau.SignaturePkcs8, donnees);
    }

    /// <inheritdoc />
    public bool Verifier(ClesPubliques cles, byte[] donnees, byte[] signature)
    {
        ArgumentNullException.ThrowIfNull(cles);
        // Null or wrongly sized input returns false and never throws; only a null key set is an
        // argument error.
        return donnees is not null
            && signature is not null
            && signature.Length == TailleSignature
            && SignatureValide(cles.SignatureSpki, donnees, signature);
    }

    /// <inheritdoc />
    public string Empreinte(ClesPubliques cles)
    {
        ArgumentNullException.ThrowIfNull(cles);

        // Les deux clés, dans l'ordre fixe déclaré par ClesPubliques, précédées d'un
        // préfixe de domaine : sans lui, une même suite d'octets pourrait avoir le même
        // code dans un autre contexte.
        byte[] donnees = [.. PrefixeEmpreinte, .. cles.ChiffrementSpki, .. cles.SignatureSpki];
        // Example: hash bytes 00 01 86 A0 read as 100000, modulo 100000 gives 0, written as
        // "00000".
        byte[] hash = SHA256.HashData(donnees);

        // 40 chiffres en huit groupes de cinq : assez long pour comparer à voix haute, assez
        // court pour tenir sur une ligne. Le module 100000 biaise très légèrement (2^32
        // n'étant pas multiple de 100000) ; c'est sans incidence sur la sécurité d'un code de
        // vérification et l'uniformité reste largement suffisante pour cet usage.
        var groupes = new string[8];
        for (int i = 0; i < groupes.Length; i++)
        {
            // Each group uses 4 of the hash bytes; eight groups use the first 32 bytes, which is
            // the whole SHA-256 digest.
            uint valeur = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(hash.AsSpan(i * 4, 4)) % 100_000;
            groupes[i] = valeur.ToString("D5", System.Globalization.CultureInfo.InvariantCulture);
        }

        return string.Join(' ', groupes);
    }

    // -----------------------------------------------------------------
    // Vérification de forme
    // -----------------------------------------------------------------

    private static void VerifierDestinataires(IReadOnlyList<DestinataireCle> destinataires)
    {
        ArgumentNullException.ThrowIfNull(destinataires);
        int n = destinataires.Count;
        // An empty recipient list is refused too, since a message nobody can open would still be
        // signed.
        if (n is 0 or > EnveloppesMax)
            throw new ArgumentException(
                $"Un message doit avoir de 1 à {EnveloppesMax} destinataires.", nameof(destinataires));

        foreach (DestinataireCle d in destinataires)
        {
            ArgumentNullException.ThrowIfNull(d, nameof(destinataires));
            ClesEc.VerifierIdentifiant(d.UtilisateurId, nameof(destinataires));
        }

        // Deux enveloppes pour un même destinataire seraient une ambiguïté inutile.
        if (destinataires.Select(d => d.UtilisateurId).Distinct(StringComparer.Ordinal).Count() != n)
            throw new ArgumentException("Un destinataire figure plusieurs fois.", nameof(destinataires));
    }

    private static bool FormeValide(MessageChiffre m)
    {
        if (!ClesEc.IdentifiantValide(m.MessageId) || !ClesEc.IdentifiantValide(m.ExpediteurId))
            return false;
        // The upper bound on the ephemeral key limits how much the SPKI parser is given before the
        // signature is checked.
        if (m.ClePubliqueEphemere is not { Length: > 0 and <= TailleSpkiMax })
            return false;
        if (m.Nonce is not { Length: AesGcmOutils.TailleNonce })
            return false;
        // 16 bytes is the GCM tag alone, so an empty payload is still accepted as valid.
        if (m.Chiffre is not { Length: >= AesGcmOutils.TailleTag })
            return false;
        if (m.Engagement is not { Length: 32 })
            return false;
        if (m.Signature is not { Length: TailleSignature })
            return false;
        if (m.Enveloppes is not { Count: > 0 and <= EnveloppesMax })
            return false;

        // Clé chiffrée : 32 octets de clé de contenu suivis de l'étiquette GCM de 16 octets.
        return m.Enveloppes.All(e =>
            e is not null
            && ClesEc.IdentifiantValide(e.DestinataireId)
            && e.Nonce is { Length: AesGcmOutils.TailleNonce }
            && e.CleChiffree is { Length: 48 });
    }

    // -----------------------------------------------------------------
    // Dérivations
    // -----------------------------------------------------------------

    private static byte[] Deriver(byte[] cleContenu, byte[] info)
        => HKDF.Expand(HashAlgorithmName.SHA256, cleContenu, AesGcmOutils.TailleCle, info);

    /// <summary>
    /// Each recipient's KEK comes from the ephemeral key and that recipient's public exchange key,
    /// so only that recipient's private key can rebuild it.
    /// </summary>
    private static CleEnveloppee Envelopper(
        ECDiffieHellman ephemere, byte[] ephemerePublique,
        DestinataireCle destinataire, string messageId, byte[] cleContenu)
    {
        using ECDiffieHellman publique = ClesEc.EcdhPublique(destinataire.Cles.ChiffrementSpki);

        // DeriverKek wipes the raw shared secret it receives, so it is passed straight in and not
        // kept in a variable.
        byte[] kek = DeriverKek(
            ephemere.DeriveRawSecretAgreement(publique.PublicKey),
            ephemerePublique, messageId, destinataire.UtilisateurId);

        try
        {
            byte[] nonce = RandomNumberGenerator.GetBytes(AesGcmOutils.TailleNonce);
            byte[] chiffree = AesGcmOutils.Chiffrer(
                kek, nonce, cleContenu, DonneesEnveloppe(messageId, destinataire.UtilisateurId));

            return new CleEnveloppee(destinataire.UtilisateurId, nonce, chiffree);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(kek);
        }
    }

    /// <summary>
    /// Symmetric to Envelopper: the recipient's private key and the ephemeral public key give the
    /// same shared secret.
    /// </summary>
    private static byte[] OuvrirEnveloppe(
        MessageChiffre message, CleEnveloppee enveloppe, TrousseauPrive destinataire)
    {
        using ECDiffieHellman privee = ClesEc.EcdhPrivee(destinataire.ChiffrementPkcs8);
        using ECDiffieHellman ephemerePublique = ClesEc.EcdhPublique(message.ClePubliqueEphemere);

        byte[] kek = DeriverKek(
            privee.DeriveRawSecretAgreement(ephemerePublique.PublicKey),
            message.ClePubliqueEphemere, message.MessageId, enveloppe.DestinataireId);

        try
        {
            return AesGcmOutils.Dechiffrer(
                kek, enveloppe.Nonce, enveloppe.CleChiffree,
                DonneesEnveloppe(message.MessageId, enveloppe.DestinataireId));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(kek);
        }
    }

    private static byte[] DeriverKek(
        byte[] secretPartage, byte[] ephemerePublique,
        string messageId, string destinataireId)
    {
        try
        {
            // Le secret d'échange sert de matière première, mais ne vaut pas clé : il
            // ne passe jamais telle quelle, toujours par HKDF.
            byte[] info = [.. InfoKek, .. DonneesEnveloppe(messageId, destinataireId)];
            // The salt is a hash of the ephemeral key, which binds the KEK to this message's
            // ephemeral key as well as to the ids in info.
            return HKDF.DeriveKey(
                HashAlgorithmName.SHA256, secretPartage, AesGcmOutils.TailleCle,
                SHA256.HashData(ephemerePublique), info);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(secretPartage);
        }
    }

    /// <summary>
    /// A "|" inside an id could produce the same text from two different id pairs; this depends on
    /// what VerifierIdentifiant allows.
    /// </summary>
    private static byte[] DonneesEnveloppe(string messageId, string destinataireId)
        => AesGcmOutils.Texte(messageId + "|" + destinataireId);

    private static byte[] DonneesAssociees(string messageId, string expediteurId, DateTimeOffset creeLe)
        => AesGcmOutils.Texte(
            $"PAC-MSG-v{Version}|{messageId}|{expediteurId}|{creeLe.ToUnixTimeMilliseconds()}");

    // -----------------------------------------------------------------
    // Signature
    // -----------------------------------------------------------------

    /// <summary>
    /// Forme canonique signée : chaque champ préfixé par sa longueur, valeurs données
    /// explicitement. Aucun dépôt de propriétés ni de JSON : rien ne dépend de l'ordre,
    /// de la culture ou de la version d'une bibliothèque.
    /// </summary>
    private static byte[] DonneesASigner(MessageChiffre message)
    {
        // BinaryWriter prefixes strings with their 7-bit encoded length and writes integers in
        // little-endian, which makes this encoding unambiguous.
        using var flux = new MemoryStream();
        using (var w = new BinaryWriter(flux, Encoding.UTF8, leaveOpen: true))
        {
            // Le préfixe de domaine distingue cette signature de toute autre utilisation
            // d'une même clé : une signature ne peut pas être rejouée ailleurs.
            w.Write("PAC-SIG-v1");
            w.Write(message.VersionProtocole);
            w.Write(message.MessageId);
            w.Write(message.ExpediteurId);
            w.Write(message.CreeLe.ToUnixTimeMilliseconds());
            EcrireOctets(w, message.ClePubliqueEphemere);
            EcrireOctets(w, message.Nonce);
            // Only the ciphertext hash is signed; it commits to the whole ciphertext at a fixed
            // size.
            EcrireOctets(w, SHA256.HashData(message.Chiffre));
            EcrireOctets(w, message.Engagement);

            // L'ordre des enveloppes est normalisé : sans cela, une protection locale qui
            // réordonnerait la liste invaliderait la signature sans raison de sécurité.
            var tries = message.Enveloppes
                .OrderBy(e => e.DestinataireId, StringComparer.Ordinal)
                .ToList();
            // The count is written before the entries so that no envelope can be added or removed
            // while the rest of the stream stays the same.
            w.Write(tries.Count);
            foreach (CleEnveloppee e in tries)
            {
                w.Write(e.DestinataireId);
                EcrireOctets(w, e.Nonce);
                EcrireOctets(w, e.CleChiffree);
            }
        }

        return flux.ToArray();
    }

    private static void EcrireOctets(BinaryWriter w, byte[] octets)
    {
        w.Write(octets.Length);
        w.Write(octets);
    }

    private static byte[] Signer(byte[] clePriveePkcs8, byte[] donnees)
    {
        using ECDsa cle = ClesEc.EcdsaPrivee(clePriveePkcs8);
        // Signature P1363 (r ‖ s) : taille fixe, sans l'ambiguïté d'encodage de l'ASN.1.
        return cle.SignData(donnees, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
    }

    /// <summary>
    /// Receives data from outside; failures to parse the key are reported as an invalid signature.
    /// </summary>
    private static bool SignatureValide(byte[] clePubliqueSpki, byte[] donnees, byte[] signature)
    {
        try
        {
            using ECDsa cle = ClesEc.EcdsaPublique(clePubliqueSpki);
            return cle.VerifyData(donnees, signature, HashAlgorithmName.SHA256,
                                  DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            // Une clé ou une signature qui ne se laisse pas lire n'est pas valide : jamais
            // d'exception vers l'appelant pour une donnée reçue.
            return false;
        }
    }
}
