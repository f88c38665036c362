/*
 * End-to-end exchange tests between two activated PCs. The theories run once over the Firebase
 * emulator relay and once over a shared folder. They cover delivery with an attachment and the
 * receipt and read acknowledgements, queueing in the outbox while the relay is down, resending
 * after a lost relay response, the per-message size cap, the daily volume cap reset by the test
 * clock and the refusal message for each broken sending rule.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;
using static LanbeLia.Tests.Messagerie.ReseauDeTest;

namespace LanbeLia.Tests.Messagerie;

public sealed class EchangeTests
{
    /// <summary>
    /// Bytes in a mebibyte, used to size attachments around the 5 Mo cap.
    /// </summary>
    private const int Mio = 1024 * 1024;

    [Theory]
    [InlineData(Firebase)]
    [InlineData(Dossier)]
    public async Task Un_message_avec_piece_jointe_va_de_A_a_B_et_les_accuses_reviennent(string relais)
    {
        await using var reseau = await DemarrerAsync(relais);
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        // 700,000 bytes cycling through 0 to 255, large enough to span several attachment blocks.
        byte[] piece = [.. Enumerable.Range(0, 700_000).Select(i => (byte)i)];

        var envoye = await a.Get<IMessagerieService>().EnvoyerAsync(Message(b, "Ordre d'opération", "Ordre", piece));
        Assert.Equal("Envoyes", envoye.Dossier);

        Assert.Equal(1, (await b.Get<IReleveMessagerieService>().ReleverAsync(manuelle: false)).Recus);
        var recu = Assert.Single(await b.Get<IMessagerieService>().ListerAsync("Reception"));
        // On B, the Ordre from A is classed as descending, with its action still to do.
        Assert.Equal(("Ordre d'opération", "Descendant", "AFaire"), (recu.Objet, recu.Sens, recu.EtatAction));

        // A's relève collects B's receipt, and the recipient's state becomes Recu.
        Assert.Equal(1, (await a.Get<IReleveMessagerieService>().ReleverAsync(false)).Accuses);
        Assert.Equal("Recu", await EtatDestinataireAsync(a, envoye.Id));

        var detail = (await b.Get<IMessagerieService>().OuvrirAsync(recu.Id))!;
        Assert.Equal("Rien à signaler.", detail.Corps);
        // The attachment read back on B equals the original bytes.
        Assert.Equal(piece, await b.Get<IMessagerieService>().LirePieceJointeAsync(recu.Id, Assert.Single(detail.PiecesJointes).Id));

        // Opening the message on B sent a read acknowledgement, and the state becomes Lu.
        Assert.Equal(1, (await a.Get<IReleveMessagerieService>().ReleverAsync(false)).Accuses);
        Assert.Equal("Lu", await EtatDestinataireAsync(a, envoye.Id));
    }

    [Theory]
    [InlineData(Firebase)]
    [InlineData(Dossier)]
    public async Task Sans_relais_l_envoi_attend_dans_la_boite_d_envoi_et_part_a_la_releve_suivante(string relais)
    {
        await using var reseau = await DemarrerAsync(relais);
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var messagerie = a.Get<IMessagerieService>();

        // With the relay cut, the message stays in BoiteEnvoi and the relève reports the relay as
        // unreachable instead of throwing.
        await reseau.CouperRelaisAsync();
        Assert.Equal("BoiteEnvoi", (await messagerie.EnvoyerAsync(Message(b, piece: [1, 2, 3]))).Dossier);
        Assert.Contains("Relais injoignable", (await a.Get<IReleveMessagerieService>().ReleverAsync(false)).Erreur);
        Assert.Equal(1, (await messagerie.EtatAsync()).EnAttenteEnvoi);
        await reseau.RetablirRelaisAsync();
        // Reads the raw outbox record and keeps its protected pending payload so the same send can
        // be replayed later.
        var depot = a.Get<IMessagerieRepository>();
        var enAttente = Assert.Single(await depot.ListerAsync(a.Get<ISessionUtilisateur>().CompteId!.Value, DossierMessage.BoiteEnvoi, null, 0, 10));
        var charge = enAttente.EnvoiEnAttenteProtege;

        // Once the relay is back, the next relève sends the queued message.
        Assert.Equal(1, (await a.Get<IReleveMessagerieService>().ReleverAsync(false)).Envoyes);
        Assert.Single(await messagerie.ListerAsync("Envoyes"));
        Assert.Equal(0, (await messagerie.EtatAsync()).EnAttenteEnvoi);

        // Déposé, mais la réponse du relais s'est perdue : le message est resté en boîte d'envoi.
        (enAttente.Dossier, enAttente.EnvoiEnAttenteProtege) = (DossierMessage.BoiteEnvoi, charge);
        // Puts the record back in the outbox with the same payload, as if the relay had kept it
        // but its answer had been lost.
        await depot.MettreAJourAsync(enAttente);
        var releve = await a.Get<IReleveMessagerieService>().ReleverAsync(false);
        // The resend counts as sent with no error, and Envoyes still holds a single copy.
        Assert.Equal((1, null), (releve.Envoyes, releve.Erreur));
        Assert.Single(await messagerie.ListerAsync("Envoyes"));
        // B receives one message, not two, so the second deposit did not duplicate it.
        Assert.Equal(1, (await b.Get<IReleveMessagerieService>().ReleverAsync(false)).Recus);
    }

    [Fact]
    public async Task Un_envoi_au_dela_du_plafond_par_message_est_refuse_sans_rien_garder()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var messagerie = a.Get<IMessagerieService>();

        // An attachment of exactly 5 Mio is refused, and nothing is kept in the outbox or in
        // Envoyes.
        var refus = await Assert.ThrowsAsync<DomainException>(() => messagerie.EnvoyerAsync(Message(b, piece: new byte[5 * Mio])));

        Assert.Contains("dépasse 5 Mo", refus.Message);
        Assert.Empty(await messagerie.ListerAsync("BoiteEnvoi"));
        Assert.Empty(await messagerie.ListerAsync("Envoyes"));
    }

    [Fact]
    public async Task Le_volume_du_jour_cumule_les_envois_et_repart_de_zero_le_lendemain()
    {
        await using var reseau = await DemarrerAsync(Dossier);
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var messagerie = a.Get<IMessagerieService>();
        // Just under 5 Mio, so each message passes the per-message cap.
        var piece = new byte[5 * Mio - 100];

        // Ten such messages fill the day's volume, and the eleventh goes over the daily limit.
        for (var i = 0; i < 10; i++) await messagerie.EnvoyerAsync(Message(b, piece: piece));
        var refus = await Assert.ThrowsAsync<DomainException>(() => messagerie.EnvoyerAsync(Message(b, piece: piece)));
        Assert.Contains("Volume d'envoi du jour dépassé", refus.Message);

        // One day later on the test clock the counter starts again from zero: 10 + 1 = 11 sent.
        reseau.Horloge.Avancer(TimeSpan.FromDays(1));
        await messagerie.EnvoyerAsync(Message(b, piece: piece));
        Assert.Equal(11, (await messagerie.ListerAsync("Envoyes")).Count);
    }

    [Fact]
    public async Task Un_envoi_hors_des_regles_est_refuse_en_nommant_le_manquement()
    {
        await using var reseau = await DemarrerAsync(Dossier);
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        // B sends upward to A, which lets the Ordre case fail on hierarchy.
        var messagerie = b.Get<IMessagerieService>();

        async Task Refus(string motif, NouveauMessageRequest demande)
            => Assert.Contains(motif, (await Assert.ThrowsAsync<DomainException>(() => messagerie.EnvoyerAsync(demande))).Message);

        // Each request breaks one rule: an order sent upward, an unknown recipient, a blank
        // subject and an unknown type.
        await Refus("on ne donne pas d'ordre", Message(a, type: "Ordre"));
        await Refus("n'existe plus dans l'annuaire", new NouveauMessageRequest { Destinataires = ["inconnu"], Objet = "Objet" });
        await Refus("objet est obligatoire", Message(a, objet: "   "));
        await Refus("Valeur de type de message inconnue", Message(a, type: "Circulaire"));
        // None of the refused requests reached Envoyes.
        Assert.Empty(await messagerie.ListerAsync("Envoyes"));
    }
}
