/*
 * Unit tests for the domain rules on personal tasks: title checks, overdue detection, step order
 * and progress, closing dates, step dates and who may change or read a task. Each test builds
 * TachePersonnelle, EtapeTache or PosteEmploi objects in memory and calls the static TacheRules or
 * PolitiqueAcces methods directly, with no storage involved. T0 is a fixed UTC instant, so
 * recorded dates compare exactly. The read-access cases use the shared ArbreDeTest tree, where
 * structures are named by short codes.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;
using LanbeLia.Domain.Taches;

namespace LanbeLia.Tests.Domain;

public sealed class TachesTests
{
    /// <summary>
    /// Fixed UTC instant; tests shift it by hours or days so that each call's date can be told
    /// apart from the others.
    /// </summary>
    private static readonly DateTime T0 = new(2025, 3, 1, 8, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void ValiderTitre_rogne_et_refuse_vide_ou_trop_long()
    {
        Assert.Equal("Rapport", TacheRules.ValiderTitre("  Rapport "));
        // Boundary case: a title of exactly TitreLongueurMax characters is kept whole, while one
        // more character is refused on the next line.
        Assert.Equal(TacheRules.TitreLongueurMax, TacheRules.ValiderTitre(new string('x', TacheRules.TitreLongueurMax)).Length);
        // Null, whitespace-only and over-length titles each raise DomainException.
        foreach (var invalide in new[] { null, "   ", new string('x', TacheRules.TitreLongueurMax + 1) })
            Assert.Throws<DomainException>(() => TacheRules.ValiderTitre(invalide));
    }

    /// <summary>
    /// An offset of -1 means the task was due yesterday and 0 means it is due today, which is not
    /// late. A closed status is never late even when past due, and a null due date is never late.
    /// </summary>
    [Theory]
    [InlineData(StatutTache.EnCours, -1, true)]
    [InlineData(StatutTache.EnCours, 0, false)]
    [InlineData(StatutTache.Terminee, -1, false)]
    [InlineData(StatutTache.AFaire, null, false)]
    public void EstEnRetard_seulement_ouverte_et_echeance_passee(StatutTache statut, int? decalageJours, bool attendu)
    {
        var aujourdHui = new DateOnly(2025, 3, 10);
        // A null offset leaves DateEcheance null; -1 gives 2025-03-09.
        var tache = new TachePersonnelle { Statut = statut, DateEcheance = decalageJours is { } d ? aujourdHui.AddDays(d) : null };
        Assert.Equal(attendu, TacheRules.EstEnRetard(tache, aujourdHui));
    }

    [Fact]
    public void AjouterEtape_place_l_etape_apres_la_plus_haute_et_refuse_un_libelle_vide()
    {
        // Existing orders are 1 and 3, with a gap, and one of the two steps is done.
        var tache = new TachePersonnelle { Etapes = { new EtapeTache { Ordre = 1, EstFaite = true }, new EtapeTache { Ordre = 3 } } };
        TacheRules.AjouterEtape(tache, " Relire ");

        var ajoutee = tache.Etapes.Last();
        // The new step takes the highest existing order plus one (3 + 1 = 4), not the count plus
        // one. Its label is trimmed, it starts undone and it is tied to the task's Id.
        Assert.Equal(("Relire", 4, false, tache.Id), (ajoutee.Libelle, ajoutee.Ordre, ajoutee.EstFaite, ajoutee.TacheId));
        // Progression is (done, total): one done step out of three after the addition.
        Assert.Equal((1, 3), TacheRules.Progression(tache));
        Assert.Throws<DomainException>(() => TacheRules.AjouterEtape(tache, " "));
        Assert.Throws<DomainException>(() => TacheRules.AjouterEtape(tache, new string('x', TacheRules.LibelleEtapeLongueurMax + 1)));
    }

    [Fact]
    public void ChangerStatut_date_la_cloture_la_garde_entre_statuts_finaux_et_l_efface_a_la_reouverture()
    {
        var tache = new TachePersonnelle { Statut = StatutTache.EnCours };
        // Moving to Terminee stamps the given instant as the closing date.
        TacheRules.ChangerStatut(tache, StatutTache.Terminee, T0);
        Assert.Equal(T0, tache.DateCloture);

        // Moving from one final status to another keeps the first closing date rather than taking
        // the new instant.
        TacheRules.ChangerStatut(tache, StatutTache.Abandonnee, T0.AddDays(1));
        Assert.Equal(T0, tache.DateCloture);

        // Reopening to a non-final status clears the closing date.
        TacheRules.ChangerStatut(tache, StatutTache.EnAttente, T0.AddDays(2));
        Assert.Null(tache.DateCloture);
    }

    [Fact]
    public void MarquerEtape_date_le_premier_cochage_et_l_efface_au_decochage()
    {
        var etape = new EtapeTache();
        TacheRules.MarquerEtape(etape, true, T0);
        // A second check an hour later does not overwrite the first date.
        TacheRules.MarquerEtape(etape, true, T0.AddHours(1));
        Assert.Equal((true, (DateTime?)T0), (etape.EstFaite, etape.DateFaite));

        TacheRules.MarquerEtape(etape, false, T0.AddHours(2));
        Assert.Equal((false, (DateTime?)null), (etape.EstFaite, etape.DateFaite));
    }

    [Fact]
    public void Seul_le_poste_proprietaire_modifie_sa_tache()
    {
        var proprietaire = new PosteEmploi();
        var tache = new TachePersonnelle { PosteProprietaireId = proprietaire.Id };
        Assert.True(PolitiqueAcces.PeutModifierTache(proprietaire, tache));
        // Being chief of a structure does not grant modification; only the owning post does.
        Assert.False(PolitiqueAcces.PeutModifierTache(new PosteEmploi { EstChefStructure = true }, tache));
    }

    /// <summary>
    /// Columns: reader's structure, reader is chief, owner's structure, owner is the reader's own
    /// post, delegated structure, super admin, expected result. The cases treat A1 as a child of A:
    /// a chief of A1 cannot read in A, while a delegation on A opens A1 to a reader from B.
    /// </summary>
    [Theory]
    [InlineData("B", false, "A1", false, null, true, true)]
    [InlineData("A", false, "A", true, null, false, true)]
    [InlineData("A", true, "A", false, null, false, true)]
    [InlineData("A", false, "A", false, null, false, false)]
    [InlineData("A1", true, "A", false, null, false, false)]
    [InlineData("A", true, "B", false, null, false, false)]
    [InlineData("B", false, "A1", false, "A", false, true)]
    [InlineData("A", false, "B", false, "A1", false, false)]
    public void PeutLireTaches_ouvre_le_sous_arbre_du_chef_et_les_delegations_jamais_au_dessus(
        string structureLecteur, bool chef, string structureProprietaire, bool memePoste,
        string? delegation, bool superAdmin, bool attendu)
    {
        var lecteur = new PosteEmploi { StructureId = ArbreDeTest.Id(structureLecteur), EstChefStructure = chef };
        // memePoste reuses the reader object as the owner so that both post ids match.
        var proprietaire = memePoste ? lecteur : new PosteEmploi { StructureId = ArbreDeTest.Id(structureProprietaire) };
        // No delegation gives an empty array, not null.
        Guid[] delegations = delegation is null ? [] : [ArbreDeTest.Id(delegation)];
        Assert.Equal(attendu, PolitiqueAcces.PeutLireTaches(lecteur, proprietaire, ArbreDeTest.Arbre, delegations, superAdmin));
    }
}
