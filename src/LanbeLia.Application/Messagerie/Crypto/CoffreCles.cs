/*
 * Declares two cryptographic contracts. ICoffreCles derives secrets from a password, an identifier
 * and a context, creates and reads recovery keys, and seals or opens a private key ring using a
 * vault key, a recovery key and an owner id. ICryptoMessagerie generates key rings and gets their
 * public keys. It encrypts from a sender's private ring to a list of recipients, and decrypts with
 * a recipient's ring and the sender's public keys. It also signs, verifies and computes key
 * fingerprints.
 */
namespace LanbeLia.Application.Messagerie.Crypto;

public interface ICoffreCles
{
    int IterationsCourantes { get; }

    SecretsDerives Deriver(
        string motDePasse,
        string identifiant,
        string contexte,
        int? iterations = null);

    CleSecoursGeneree GenererCleSecours();

    byte[] LireCleSecours(string texte);

    CoffreScelle Sceller(
        TrousseauPrive trousseau,
        byte[] cleCoffre,
        byte[] cleSecours,
        string proprietaireId);

    TrousseauPrive Ouvrir(
        CoffreScelle coffre,
        byte[] cleCoffre,
        byte[] cleSecours,
        string proprietaireId);
}

public interface ICryptoMessagerie
{
    int VersionProtocole { get; }

    TrousseauGenere GenererTrousseau();

    ClesPubliques ClesPubliquesDe(TrousseauPrive trousseau);

    MessageChiffre Chiffrer(
        MessageAChiffrer message,
        TrousseauPrive expediteur,
        IReadOnlyList<DestinataireCle> destinataires);

    /// <summary>
    /// The recipient id is needed as well as its key ring, because one MessageChiffre is built for
    /// a whole list of recipients.
    /// </summary>
    byte[] Dechiffrer(
        MessageChiffre message,
        string destinataireId,
        TrousseauPrive destinataire,
        ClesPubliques expediteur);

    byte[] Signer(TrousseauPrive trousseau, byte[] donnees);

    bool Verifier(ClesPubliques cles, byte[] donnees, byte[] signature);

    string Empreinte(ClesPubliques cles);
}
