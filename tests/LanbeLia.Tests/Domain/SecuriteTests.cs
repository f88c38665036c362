/*
 * Tests the account security rules: effective administration level and accreditations from the
 * held post, what an account administrator may manage inside the structure tree, level changes,
 * identifier and password rules, temporary passwords, lockout after failures, and PBKDF2 password
 * hashes. Policy checks take an ActeurComptes and the shared ArbreDeTest tree. Rule breaks are
 * expected as a DomainException, while hash checks return false instead of throwing.
 */
using System.Security.Cryptography;
using System.Text;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;
using static LanbeLia.Domain.Enums.NiveauAdministration;

namespace LanbeLia.Tests.Domain;

public sealed class SecuriteTests
{
    /// <summary>
    /// An active chief post lifts a plain account to AdminComptes and adds Administration to its
    /// accreditations, while an inactive post adds nothing. SuperAdmin gets every accreditation
    /// even with none assigned.
    /// </summary>
    [Theory]
    [InlineData(Aucun, true, true, Accreditations.Planification, AdminComptes, Accreditations.Planification | Accreditations.Administration)]
    [InlineData(Aucun, true, false, Accreditations.Planification, Aucun, Accreditations.Planification)]
    [InlineData(SuperAdmin, false, true, Accreditations.Aucune, SuperAdmin, Accreditations.Toutes)]
    public void Le_poste_actif_de_chef_releve_a_AdminComptes_qui_detient_l_administration(
        NiveauAdministration attribue, bool chef, bool posteActif, Accreditations accreditations,
        NiveauAdministration niveauAttendu, Accreditations accreditationsAttendues)
    {
        var compte = new CompteUtilisateur { NiveauAdministration = attribue, Accreditations = accreditations };
        var poste = new PosteEmploi { EstChefStructure = chef, EstActif = posteActif };
        Assert.Equal(niveauAttendu, RegleCompte.NiveauEffectif(compte, poste));
        Assert.Equal(accreditationsAttendues, RegleCompte.AccreditationsEffectives(compte, poste));
    }

    /// <summary>
    /// An AdminComptes in A may manage a plain account in A and an AdminComptes in A1 below it. It
    /// may not manage a peer in A, a SuperAdmin, a structure outside its subtree (B or R above it),
    /// or anything at all without a structure. A plain account is admitted on its own account and
    /// refused on another.
    /// </summary>
    [Theory]
    [InlineData(SuperAdmin, null, AdminComptes, "R", false, true)]
    [InlineData(Aucun, null, Aucun, "B", true, true)]
    [InlineData(AdminComptes, "A", Aucun, "A", false, true)]
    [InlineData(AdminComptes, "A", AdminComptes, "A1", false, true)]
    [InlineData(AdminComptes, "A", AdminComptes, "A", false, false)]
    [InlineData(AdminComptes, "A", SuperAdmin, "A1", false, false)]
    [InlineData(AdminComptes, "A", Aucun, "B", false, false)]
    [InlineData(AdminComptes, "A", Aucun, "R", false, false)]
    [InlineData(AdminComptes, null, Aucun, "A", false, false)]
    [InlineData(Aucun, "R", Aucun, "A", false, false)]
    public void PeutGerer_limite_l_admin_comptes_a_son_sous_arbre_et_aux_chefs_strictement_dessous(
        NiveauAdministration niveauActeur, string? structureActeur, NiveauAdministration niveauCible,
        string structureCible, bool memeCompte, bool attendu)
    {
        var acteur = new ActeurComptes(Guid.NewGuid(), niveauActeur, ArbreDeTest.IdOuNul(structureActeur));
        var cible = new CibleCompte(memeCompte ? acteur.CompteId : Guid.NewGuid(), niveauCible, ArbreDeTest.Id(structureCible));
        Assert.Equal(attendu, PolitiqueComptes.PeutGerer(acteur, cible, ArbreDeTest.Arbre));
    }

    /// <summary>
    /// Post assignment follows the same subtree rule: SuperAdmin passes on B, and AdminComptes
    /// passes inside A but not at R above it.
    /// </summary>
    [Theory]
    [InlineData(SuperAdmin, null, "B", true)]
    [InlineData(AdminComptes, "A", "A", true)]
    [InlineData(AdminComptes, "A", "R", false)]
    [InlineData(Aucun, "R", "A", false)]
    public void PeutAffecterPoste_reste_dans_le_sous_arbre_de_l_admin_comptes(
        NiveauAdministration niveau, string? structureActeur, string structurePoste, bool attendu)
    {
        var acteur = new ActeurComptes(Guid.NewGuid(), niveau, ArbreDeTest.IdOuNul(structureActeur));
        Assert.Equal(attendu, PolitiqueComptes.PeutAffecterPoste(acteur, ArbreDeTest.Id(structurePoste), ArbreDeTest.Arbre));
    }

    /// <summary>
    /// Each row gives actor, old and new assigned level, and old and new effective level. Making an
    /// account SuperAdmin is refused even to a SuperAdmin, while keeping an existing one passes. A
    /// drop in the effective level is admitted only for a SuperAdmin actor, even when the assigned
    /// level stays unchanged.
    /// </summary>
    [Theory]
    [InlineData(SuperAdmin, Aucun, SuperAdmin, Aucun, SuperAdmin, false)]
    [InlineData(SuperAdmin, SuperAdmin, SuperAdmin, SuperAdmin, SuperAdmin, true)]
    [InlineData(AdminComptes, Aucun, AdminComptes, Aucun, AdminComptes, true)]
    [InlineData(AdminComptes, AdminComptes, Aucun, AdminComptes, Aucun, false)]
    [InlineData(AdminComptes, Aucun, Aucun, AdminComptes, Aucun, false)]
    [InlineData(SuperAdmin, AdminComptes, Aucun, AdminComptes, Aucun, true)]
    public void EnsureChangementNiveau_interdit_de_nommer_un_super_admin_et_reserve_les_baisses_au_super_admin(
        NiveauAdministration acteur, NiveauAdministration ancienAttribue, NiveauAdministration nouveauAttribue,
        NiveauAdministration ancienEffectif, NiveauAdministration nouveauEffectif, bool admis)
    {
        var erreur = Record.Exception(() => PolitiqueComptes.EnsureChangementNiveau(
            new ActeurComptes(Guid.NewGuid(), acteur, null), ancienAttribue, nouveauAttribue, ancienEffectif, nouveauEffectif));
        Assert.Equal(admis, erreur is null);
        if (!admis) Assert.IsType<DomainException>(erreur);
    }

    [Fact]
    public void NormaliserIdentifiant_rend_minuscule_sans_espace_ou_refuse()
    {
        // The identifier is trimmed and lower-cased. Null, too short, containing an inner space,
        // or one character over IdentifiantLongueurMax all throw.
        Assert.Equal("jean.dupont@armee.example", RegleCompte.NormaliserIdentifiant(" Jean.Dupont@Armee.Example "));
        foreach (var invalide in new[] { null, "ab", "jean dupont@armee.example", new string('a', RegleCompte.IdentifiantLongueurMax + 1) })
            Assert.Throws<DomainException>(() => RegleCompte.NormaliserIdentifiant(invalide));
    }

    [Theory]
    [InlineData("Motdepasse-2024", true)]
    [InlineData("Court-20", false)]
    [InlineData("motdepasse2024", false)]
    [InlineData("Cle-JEAN.dupont-9", false)]
    public void ValiderMotDePasse_exige_12_caracteres_3_familles_et_pas_l_identifiant(string motDePasse, bool admis)
    {
        // 'Court-20' is too short, and the lowercase-and-digits one has too few character
        // families. The last one contains the identifier's part before '@' in another case.
        var erreur = Record.Exception(() => RegleCompte.ValiderMotDePasse(motDePasse, "jean.dupont@armee.example"));
        Assert.Equal(admis, erreur is null);
        if (!admis) Assert.IsType<DomainException>(erreur);
    }

    [Fact]
    public void GenererMotDePasseProvisoire_respecte_toujours_la_regle_des_mots_de_passe()
    {
        // Fifty draws, each 16 characters long. ValiderMotDePasse throws, and so fails the test,
        // if a draw breaks the password rule.
        for (var i = 0; i < 50; i++)
        {
            var provisoire = RegleCompte.GenererMotDePasseProvisoire();
            Assert.Equal(16, provisoire.Length);
            RegleCompte.ValiderMotDePasse(provisoire, "jean.dupont@armee.example");
        }
    }

    [Fact]
    public void Cinq_echecs_verrouillent_quinze_minutes_et_un_succes_deverrouille()
    {
        var compte = new CompteUtilisateur();
        var t0 = new DateTime(2025, 3, 1, 8, 0, 0, DateTimeKind.Utc);
        // SeuilEchecs - 1 failures leave the account unlocked. The next failure locks it until
        // exactly 15 minutes later, exclusive, and resets the counter to 0.
        for (var i = 0; i < RegleCompte.SeuilEchecs - 1; i++)
            RegleCompte.EnregistrerEchec(compte, t0);
        Assert.False(RegleCompte.EstVerrouille(compte, t0));

        RegleCompte.EnregistrerEchec(compte, t0);
        Assert.Equal(0, compte.EchecsConsecutifs);
        Assert.True(RegleCompte.EstVerrouille(compte, t0.AddMinutes(15).AddTicks(-1)));
        Assert.False(RegleCompte.EstVerrouille(compte, t0.AddMinutes(15)));

        // One more failure and then a success clear the counter and the lock, and record the
        // success time as DerniereConnexion.
        RegleCompte.EnregistrerEchec(compte, t0);
        RegleCompte.EnregistrerSucces(compte, t0.AddMinutes(1));
        Assert.Equal((0, (DateTime?)null, (DateTime?)t0.AddMinutes(1)),
            (compte.EchecsConsecutifs, compte.VerrouilleJusqua, compte.DerniereConnexion));
    }

    [Fact]
    public void Hacher_puis_Verifier_accepte_le_bon_mot_de_passe_seul()
    {
        // The hash text starts with the algorithm and the iteration count, separated by '$'. Two
        // hashes of the same password differ, so each one draws its own salt. A stored count of
        // 1000 matches a required 1000, but a required 500 asks for rehashing.
        var hash = MotDePasseHasher.Hacher("Motdepasse-2024", 1000);
        Assert.StartsWith("PBKDF2-SHA256$1000$", hash);
        Assert.True(MotDePasseHasher.Verifier("Motdepasse-2024", hash));
        Assert.False(MotDePasseHasher.Verifier("motdepasse-2024", hash));
        Assert.NotEqual(hash, MotDePasseHasher.Hacher("Motdepasse-2024", 1000));
        Assert.False(MotDePasseHasher.DoitEtreRecalcule(hash, 1000));
        Assert.True(MotDePasseHasher.DoitEtreRecalcule(hash, 500));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("PBKDF2-SHA256$1000$AAAAAAAAAAAAAAAAAAAAAA==")]
    [InlineData("PBKDF2-SHA1$1000$AAAAAAAAAAAAAAAAAAAAAA==$AAAA")]
    [InlineData("PBKDF2-SHA256$0$AAAAAAAAAAAAAAAAAAAAAA==$AAAA")]
    [InlineData("PBKDF2-SHA256$+1000$AAAAAAAAAAAAAAAAAAAAAA==$AAAA")]
    [InlineData("PBKDF2-SHA256$1000$pas*du*base64$AAAA")]
    [InlineData("PBKDF2-SHA256$1000$$AAAA")]
    public void Un_hash_illisible_ne_verifie_rien_et_doit_etre_recalcule(string? hash)
    {
        // Each row breaks the 'PBKDF2-SHA256$count$salt$hash' shape: null or empty, a missing
        // fourth part, another algorithm, a zero or signed count, or an invalid or empty Base64
        // salt. Verifier returns false for each, and each hash asks for rehashing.
        Assert.False(MotDePasseHasher.Verifier("Motdepasse-2024", hash!));
        Assert.True(MotDePasseHasher.DoitEtreRecalcule(hash!, 1000));
    }

    [Fact]
    public void Un_hash_d_une_autre_taille_se_verifie_mais_doit_etre_recalcule()
    {
        // An 8-byte salt and a 20-byte key, derived directly with Rfc2898DeriveBytes.Pbkdf2, still
        // verify, so Verifier uses the stored key's length. DoitEtreRecalcule still flags the hash
        // even at the required 1000 iterations.
        var sel = new byte[8];
        var empreinte = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes("Motdepasse-2024"), sel, 1000, HashAlgorithmName.SHA256, 20);
        var hash = $"PBKDF2-SHA256$1000${Convert.ToBase64String(sel)}${Convert.ToBase64String(empreinte)}";
        Assert.True(MotDePasseHasher.Verifier("Motdepasse-2024", hash));
        Assert.True(MotDePasseHasher.DoitEtreRecalcule(hash, 1000));
    }
}
