/*
 * Unit tests of the messaging cryptography on a single test PC. They cover message encryption and
 * signing for named recipients, attachment encryption in blocks and the key vault sealed by a
 * password-derived key and a recovery key. Each failure case checks the exact MotifEchecCrypto
 * carried by EchecCryptographiqueException, through the Echec helper.
 */
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Tests.Messagerie;

public sealed class CryptoTests
{
    /// <summary>
    /// Runs the action, requires EchecCryptographiqueException and compares its Motif with the
    /// expected reason.
    /// </summary>
    private static void Echec(MotifEchecCrypto motif, Action action)
        => Assert.Equal(motif, Assert.Throws<EchecCryptographiqueException>(action).Motif);

    [Fact]
    public async Task Dechiffrer_refuse_l_etranger_la_mauvaise_signature_l_alteration_et_un_format_inconnu()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var crypto = pc.Get<ICryptoMessagerie>();
        // Three independent key rings: sender, intended recipient and outsider.
        var (exp, dest, autre) = (crypto.GenererTrousseau(), crypto.GenererTrousseau(), crypto.GenererTrousseau());
        // Encrypts a fixed payload from the sender, signed with the sender's private key, for a
        // single recipient id "dest" using the given public keys.
        MessageChiffre Chiffrer(ClesPubliques cles) => crypto.Chiffrer(
            new MessageAChiffrer("m1", "exp", DateTimeOffset.UtcNow, "secret"u8.ToArray()), exp.Prive, [new DestinataireCle("dest", cles)]);
        var message = Chiffrer(dest.Publiques);

        Assert.Equal("secret"u8.ToArray(), crypto.Dechiffrer(message, "dest", dest.Prive, exp.Publiques));
        // An id that is not among the recipients gives NonDestinataire.
        Echec(MotifEchecCrypto.NonDestinataire, () => crypto.Dechiffrer(message, "autre", autre.Prive, exp.Publiques));
        // Checking against the wrong sender's public keys fails the signature.
        Echec(MotifEchecCrypto.SignatureInvalide, () => crypto.Dechiffrer(message, "dest", dest.Prive, autre.Publiques));
        // Shifting CreeLe by one second also fails the signature, so the creation time is covered
        // by it.
        Echec(MotifEchecCrypto.SignatureInvalide, () => crypto.Dechiffrer(message with { CreeLe = message.CreeLe.AddSeconds(1) }, "dest", dest.Prive, exp.Publiques));
        // Encrypted to the outsider's keys but labelled "dest": the real recipient's keys cannot
        // open it.
        Echec(MotifEchecCrypto.ContenuAltere, () => crypto.Dechiffrer(Chiffrer(autre.Publiques), "dest", dest.Prive, exp.Publiques));
        // A replaced nonce is reported as altered content.
        Echec(MotifEchecCrypto.ContenuAltere, () => crypto.Dechiffrer(message with { Nonce = new byte[8] }, "dest", dest.Prive, exp.Publiques));
        // Protocol version 2 is refused outright.
        Echec(MotifEchecCrypto.VersionNonSupportee, () => crypto.Dechiffrer(message with { VersionProtocole = 2 }, "dest", dest.Prive, exp.Publiques));
        // A signature made with another private key does not verify under the sender's public
        // keys.
        Assert.False(crypto.Verifier(exp.Publiques, "accuse"u8.ToArray(), crypto.Signer(autre.Prive, "accuse"u8.ToArray())));
    }

    [Fact]
    public async Task Une_piece_jointe_incomplete_reordonnee_ou_alteree_est_refusee()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var chiffrement = pc.Get<IChiffrementPiecesJointes>();
        // 2,500 bytes in blocks of 1,024 give 1,024 + 1,024 + 452, hence three blocks.
        byte[] contenu = [.. Enumerable.Range(0, 2500).Select(i => (byte)i)];
        var pj = chiffrement.Chiffrer(contenu, 1024);
        // Copy of the second block with its lowest bit flipped.
        byte[] altere = [.. pj.Blocs[1]];
        altere[0] ^= 1;

        Assert.Equal(3, pj.Blocs.Count);
        Assert.Equal(contenu, chiffrement.Dechiffrer(pj.Id, pj.Cle!, pj.Blocs, pj.Empreinte));
        // Empty, truncated, reordered and altered block lists all give PieceJointeIncomplete.
        foreach (var blocs in new IReadOnlyList<byte[]>[] { [], [pj.Blocs[0], pj.Blocs[1]], [pj.Blocs[1], pj.Blocs[0], pj.Blocs[2]], [pj.Blocs[0], altere, pj.Blocs[2]] })
            Echec(MotifEchecCrypto.PieceJointeIncomplete, () => chiffrement.Dechiffrer(pj.Id, pj.Cle!, blocs, pj.Empreinte));
        // The blocks are refused under a different attachment id.
        Echec(MotifEchecCrypto.PieceJointeIncomplete, () => chiffrement.Dechiffrer(Guid.NewGuid(), pj.Cle!, pj.Blocs, pj.Empreinte));
        // A fingerprint other than the one produced by encryption is refused.
        Echec(MotifEchecCrypto.PieceJointeIncomplete, () => chiffrement.Dechiffrer(pj.Id, pj.Cle!, pj.Blocs, new byte[32]));
    }

    [Fact]
    public async Task Le_coffre_ne_s_ouvre_qu_avec_le_mot_de_passe_la_cle_de_secours_et_le_proprietaire()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var coffre = pc.Get<ICoffreCles>();
        var trousseau = pc.Get<ICryptoMessagerie>().GenererTrousseau().Prive;
        // Derives the vault key and a remote password from the password, an identifier and a
        // project.
        var secrets = coffre.Deriver("Mot-de-passe-été", "Alpha", "projet");
        var secours = coffre.GenererCleSecours();
        // Seals the private key ring with the vault key, the recovery key bytes and the owner uid;
        // all three are needed to open it.
        var scelle = coffre.Sceller(trousseau, secrets.CleCoffre, secours.Octets, "uid-a");

        // The password is written with decomposed accents and the identifier with spaces and
        // another case, yet the same remote password is derived. The iteration count stored in the
        // sealed vault is reused.
        var decompose = coffre.Deriver("Mot-de-passe-e\u0301te\u0301", " alpha ", "projet", scelle.IterationsDerivation);
        Assert.Equal(secrets.MotDePasseDistant, decompose.MotDePasseDistant);
        // Typed lowercase, with o for 0, l for 1 and spaces for hyphens, the recovery key still
        // reads back to the same bytes.
        var saisie = secours.Texte.ToLowerInvariant().Replace('0', 'o').Replace('1', 'l').Replace("-", " ");
        Assert.Equal(trousseau.SignaturePkcs8, coffre.Ouvrir(scelle, decompose.CleCoffre, coffre.LireCleSecours(saisie), "uid-a").SignaturePkcs8);
        // Another project derives a different remote password.
        Assert.NotEqual(secrets.MotDePasseDistant, coffre.Deriver("Mot-de-passe-été", "alpha", "autre-projet").MotDePasseDistant);

        // Wrong password, wrong recovery key, wrong owner and unknown vault version all give
        // CoffreIllisible.
        Echec(MotifEchecCrypto.CoffreIllisible, () => coffre.Ouvrir(scelle, coffre.Deriver("Autre-passe", "alpha", "projet").CleCoffre, secours.Octets, "uid-a"));
        Echec(MotifEchecCrypto.CoffreIllisible, () => coffre.Ouvrir(scelle, secrets.CleCoffre, coffre.GenererCleSecours().Octets, "uid-a"));
        Echec(MotifEchecCrypto.CoffreIllisible, () => coffre.Ouvrir(scelle, secrets.CleCoffre, secours.Octets, "uid-b"));
        Echec(MotifEchecCrypto.CoffreIllisible, () => coffre.Ouvrir(scelle with { Version = 2 }, secrets.CleCoffre, secours.Octets, "uid-a"));
        // Changing only the last character makes the text unreadable, so a mistyped key is caught
        // when read, before any vault opening.
        var erreur = secours.Texte[..^1] + (secours.Texte[^1] == 'A' ? 'B' : 'A');
        Assert.Throws<FormatException>(() => coffre.LireCleSecours(erreur));
        // A key cut short by two characters is refused as well.
        Assert.Throws<FormatException>(() => coffre.LireCleSecours(secours.Texte[..^2]));
    }
}
