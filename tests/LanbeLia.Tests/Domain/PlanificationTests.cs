/*
 * Checks how planned months are stored as text and mapped to quarters. MoisPlanifiesCodec writes
 * twelve comma-separated slots, each holding a month's initial or '-'. It reads the initials back
 * by moving forward through the year. TrimestrePlanification derives per-quarter flags from that
 * set and compares them with entered quarter values.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Planning;
using static LanbeLia.Domain.Enums.PeriodiciteMois;

namespace LanbeLia.Tests.Domain;

public sealed class PlanificationTests
{
    [Fact]
    public void Serialize_ecrit_les_initiales_dans_l_ordre_du_calendrier_et_se_relit()
    {
        // Duplicates collapse and input order is ignored: each month fills its calendar slot, so
        // Feb, Apr and Oct land in slots 2, 4 and 10. An empty set gives an empty string rather
        // than twelve dashes.
        var texte = MoisPlanifiesCodec.Serialize([Oct, Fev, Avr, Fev]);
        Assert.Equal("-,F,-,A,-,-,-,-,-,O,-,-", texte);
        Assert.Equal([Fev, Avr, Oct], MoisPlanifiesCodec.Deserialize(texte).Order());
        Assert.Equal(MoisPlanifiesCodec.TousLesMois, MoisPlanifiesCodec.Serialize(Enum.GetValues<PeriodiciteMois>().Reverse()));
        Assert.Equal(string.Empty, MoisPlanifiesCodec.Serialize([]));
    }

    [Theory]
    [InlineData(Juil)]
    [InlineData(Jan, Avr, Juil, Oct)]
    [InlineData(Mai, Juin)]
    public void Serialize_se_relit_quand_les_initiales_se_repetent(params PeriodiciteMois[] mois)
        => Assert.Equal(mois, MoisPlanifiesCodec.Deserialize(MoisPlanifiesCodec.Serialize(mois)).Order());

    /// <summary>
    /// Initials repeat (J three times, M and A twice), so each letter is matched to the next month
    /// after the previous match that has that initial. 'j,f,m' gives Jan, Feb, Mar, while 'd, j'
    /// stops at Dec because no month after December starts with J.
    /// </summary>
    [Theory]
    [InlineData(" j , f ,m ", Jan, Fev, Mar)]
    [InlineData("d, j", Dec)]
    [InlineData("  ")]
    [InlineData("j,f,m,a,m,j, j,a,s,o,n,d", Jan, Fev, Mar, Avr, Mai, Juin, Juil, Aout, Sep, Oct, Nov, Dec)]
    public void Deserialize_lit_les_initiales_sans_casse_en_avancant_dans_l_annee(string texte, params PeriodiciteMois[] attendus)
        => Assert.Equal(attendus, MoisPlanifiesCodec.Deserialize(texte).Order());

    [Theory]
    [InlineData(Mar, 1)]
    [InlineData(Avr, 2)]
    [InlineData(Juin, 2)]
    [InlineData(Juil, 3)]
    [InlineData(Sep, 3)]
    [InlineData(Oct, 4)]
    public void TrimestreOf_et_MoisDuTrimestre_decoupent_l_annee_de_la_meme_facon(PeriodiciteMois mois, int trimestre)
    {
        Assert.Equal(trimestre, TrimestrePlanification.TrimestreOf(mois));
        Assert.Contains(mois, TrimestrePlanification.MoisDuTrimestre(trimestre));
    }

    [Fact]
    public void DeriverCiblesDepuisMois_marque_un_trimestre_des_qu_un_de_ses_mois_est_coche()
        => Assert.Equal((1, 0, 0, 1), TrimestrePlanification.DeriverCiblesDepuisMois("J,F,O"));

    /// <summary>
    /// Quarter values count only as present or absent: 3 in quarter 1 matches just as 1 does. An
    /// empty month text and all-zero values are not reported as incoherent. MessageIncoherence must
    /// be non-null in exactly the incoherent cases.
    /// </summary>
    [Theory]
    [InlineData("J,F,O", 1, 0, 0, 1, false)]
    [InlineData("J,F,O", 3, 0, 0, 1, false)]
    [InlineData("J,F,O", 1, 1, 0, 1, true)]
    [InlineData("J,F,O", 1, 0, 0, 0, true)]
    [InlineData("", 1, 0, 0, 0, false)]
    [InlineData("J,F,O", 0, 0, 0, 0, false)]
    public void EstIncoherent_compare_la_presence_par_trimestre_hors_saisie_incomplete(
        string mois, int t1, int t2, int t3, int t4, bool incoherent)
    {
        var ensemble = MoisPlanifiesCodec.Deserialize(mois);
        Assert.Equal(incoherent, TrimestrePlanification.EstIncoherent(ensemble, t1, t2, t3, t4));
        Assert.Equal(incoherent, TrimestrePlanification.MessageIncoherence(ensemble, t1, t2, t3, t4) is not null);
    }
}
