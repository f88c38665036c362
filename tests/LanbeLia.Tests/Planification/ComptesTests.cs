/*
 * Tests the account administration service on a single PC: listing, creation, modification,
 * password reset, activation, unlocking, and refusals tied to role, perimeter and the
 * super-administrator policy. BureauAsync builds a small post hierarchy and four accounts under
 * the super-administrator session. OuvrirEnTantQue then switches that session to one of those
 * accounts, so the same service is exercised from that actor's perimeter without any login.
 * VerrouillerAsync writes a lock straight through the repository.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Comptes;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Tests.Planification;

public sealed class ComptesTests
{
    /// <summary>
    /// EMAA-EM (chef EMAA-EM-CHEF) ⊃ EMAA-DOPS (chef amorcé, DOPS-OFF) ; DIAA (DIAA-OFF) à côté.
    /// Les comptes sont créés par le super-administrateur, dont la session reste ouverte.
    /// </summary>
    private sealed record Bureau(PosteDeTest Pc, CompteUtilisateurDto ChefEm, CompteUtilisateurDto ChefDops,
        CompteUtilisateurDto OffDops, CompteUtilisateurDto OffDiaa, Guid PosteOffDiaa)
    {
        /// <summary>
        /// Resolved on each access; every call runs under the session currently open on the PC.
        /// </summary>
        public ICompteUtilisateurService Comptes => Pc.Get<ICompteUtilisateurService>();

        /// <summary>Ouvre la session d'un compte comme la connexion le fait (niveau effectif, structure du poste).</summary>
        public void OuvrirEnTantQue(CompteUtilisateurDto compte, Guid structureId)
        {
            var session = Pc.Get<ISessionUtilisateur>();
            // The level comes from NiveauEffectif, not the attributed level, so a chief post's
            // promotion to AdminComptes reaches the session as it would after login.
            session.Ouvrir(compte.PosteEmploiId, compte.Id, compte.Identifiant, Enum.Parse<NiveauAdministration>(compte.NiveauEffectif));
            // The structure is supplied by the caller and sets the actor's perimeter; passing the
            // wrong one would shift what the service lets the actor see.
            session.DefinirDetails(compte.NomAffiche, compte.Grade, structureId);
        }
    }

    private static async Task<Bureau> BureauAsync()
    {
        var pc = await PosteDeTest.CreerAsync();
        // Marked chief of the staff structure, above the operations division, so its holder
        // administers that division.
        var chefEm = await Amorce.AjouterPosteAsync(pc, "EMAA-EM-CHEF", PlanificationSeedIds.EmaaEtatMajor, chef: true);
        var offDops = await Amorce.AjouterPosteAsync(pc, "DOPS-OFF", PlanificationSeedIds.EmaaDivisionOperations);
        var offDiaa = await Amorce.AjouterPosteAsync(pc, "DIAA-OFF", PlanificationSeedIds.Diaa);
        // Posts go straight to the database; the accounts below need this session because they are
        // created through the service.
        Amorce.OuvrirSuperAdmin(pc);
        // off.dops gets the attributed level AdminComptes, making it an administrator inside its
        // own structure. chef.dops holds the seeded chief post, so its effective level rises
        // through the post alone.
        return new Bureau(pc,
            await Amorce.CreerCompteAsync(pc, "chef.em@fac.example", chefEm),
            await Amorce.CreerCompteAsync(pc, "chef.dops@fac.example", PlanificationSeedIds.PosteChefDivisionOperations),
            await Amorce.CreerCompteAsync(pc, "off.dops@fac.example", offDops, "AdminComptes"),
            await Amorce.CreerCompteAsync(pc, "off.diaa@fac.example", offDiaa),
            offDiaa);
    }

    /// <summary>
    /// Returns the DomainException message so tests compare the exact refusal text; another
    /// exception type, or none, fails the test.
    /// </summary>
    private static async Task<string> RefusAsync(Func<Task> action)
        => (await Assert.ThrowsAsync<DomainException>(action)).Message;

    [Fact]
    public async Task La_liste_des_comptes_se_limite_au_perimetre_de_l_acteur()
    {
        var b = await BureauAsync();
        // The discard only keeps the PC's disposal at the end of the test.
        await using var _ = b.Pc;

        // The super-administrator sees all four accounts; its own session id matches none of them.
        Assert.Equal(4, (await b.Comptes.ListAsync()).Count);
        b.OuvrirEnTantQue(b.ChefEm, PlanificationSeedIds.EmaaEtatMajor);
        // Lui-même, le chef et l'administrateur de la division subordonnée ; pas la DIAA voisine.
        Assert.Equal(["chef.dops@fac.example", "chef.em@fac.example", "off.dops@fac.example"],
            (await b.Comptes.ListAsync()).Select(c => c.Identifiant));
        // Switching the session on the same PC changes the perimeter without a new login.
        b.OuvrirEnTantQue(b.ChefDops, PlanificationSeedIds.EmaaDivisionOperations);
        // Un administrateur de sa propre structure lui échappe : seul un supérieur le gère.
        Assert.Equal(["chef.dops@fac.example"], (await b.Comptes.ListAsync()).Select(c => c.Identifiant));
    }

    [Fact]
    public async Task Creation_d_un_compte_sur_un_poste_de_chef()
    {
        // Fresh PC with no accounts, so after creation the list holds exactly this one.
        await using var pc = await PosteDeTest.CreerAsync();
        Amorce.OuvrirSuperAdmin(pc);

        // Padded mixed-case identifier, padded display name and a spelled-out grade, to check how
        // creation normalises them.
        var cree = await pc.Get<ICompteUtilisateurService>().CreerAsync(new CreerCompteRequest
        {
            Identifiant = " Nouveau.Chef@FAC.example ",
            MotDePasse = Amorce.MotDePasse,
            PosteEmploiId = PlanificationSeedIds.PosteChefDivisionOperations,
            NomAffiche = "  Kabila  ",
            Grade = "Colonel",
            Accreditations = ["Planification", "Annuaire"],
        });

        var lu = Assert.Single(await pc.Get<ICompteUtilisateurService>().ListAsync());
        Assert.Equal(cree.Id, lu.Id);
        // The identifier is trimmed and lowercased.
        Assert.Equal("nouveau.chef@fac.example", lu.Identifiant);
        Assert.Equal("Kabila", lu.NomAffiche);
        // "Colonel" is stored as the code COL.
        Assert.Equal("COL", lu.Grade);
        // The attributed level stays Aucun, but the chief post raises the effective level to
        // AdminComptes and sets the administrator-by-post flag.
        Assert.Equal(("Aucun", "AdminComptes", true), (lu.NiveauAdministration, lu.NiveauEffectif, lu.EstAdministrateurParPoste));
        // Administration is appended after the requested accreditations, following from the
        // effective level.
        Assert.Equal(["Planification", "Annuaire", "Administration"], lu.Accreditations);
        // A newly created account must change its password at first login.
        Assert.True(lu.DoitChangerMotDePasse);
        var stocke = await pc.Get<ICompteUtilisateurRepository>().GetByIdAsync(cree.Id);
        // Only a hash is stored; the plain password is checked against it.
        Assert.True(MotDePasseHasher.Verifier(Amorce.MotDePasse, stocke!.HashMotDePasse));
    }

    [Fact]
    public async Task Modification_d_un_compte_change_son_poste_son_grade_et_ses_droits()
    {
        var b = await BureauAsync();
        await using var _ = b.Pc;

        // Moves the DIAA officer onto the seeded chief post while keeping the attributed level at
        // Aucun.
        await b.Comptes.ModifierAsync(b.OffDiaa.Id, new ModifierCompteRequest
        {
            PosteEmploiId = PlanificationSeedIds.PosteChefDivisionOperations,
            NiveauAdministration = "Aucun",
            NomAffiche = "Mutée",
            Grade = "LTN",
            Accreditations = ["Messagerie"],
        });

        var lu = (await b.Comptes.ListAsync()).Single(c => c.Id == b.OffDiaa.Id);
        // The new post alone lifts the effective level to AdminComptes, as on creation.
        Assert.Equal(("EMAA-DOPS-CHEF", "Mutée", "LTN", "AdminComptes"), (lu.PosteCode, lu.NomAffiche, lu.Grade, lu.NiveauEffectif));
        // Administration follows the single requested accreditation.
        Assert.Equal(["Messagerie", "Administration"], lu.Accreditations);
    }

    [Fact]
    public async Task Reinitialisation_du_mot_de_passe_leve_le_verrou_et_impose_le_changement()
    {
        var b = await BureauAsync();
        await using var _ = b.Pc;
        // The lock is written directly to the store before the reset.
        await VerrouillerAsync(b.Pc, b.OffDiaa.Id);
        const string provisoire = "Provisoire#2026-ok";

        var dto = await b.Comptes.ReinitialiserMotDePasseAsync(b.OffDiaa.Id, provisoire);

        Assert.False(dto.EstVerrouille);
        Assert.True(dto.DoitChangerMotDePasse);
        var stocke = await b.Pc.Get<ICompteUtilisateurRepository>().GetByIdAsync(b.OffDiaa.Id);
        Assert.True(MotDePasseHasher.Verifier(provisoire, stocke!.HashMotDePasse));
        // The reset also clears the failure counter that VerrouillerAsync set to 3.
        Assert.Equal(0, stocke.EchecsConsecutifs);
        // A weak provisional password is refused; only the exception type is checked.
        await Assert.ThrowsAsync<DomainException>(() => b.Comptes.ReinitialiserMotDePasseAsync(b.OffDiaa.Id, "faible"));
    }

    [Fact]
    public async Task Desactivation_puis_reactivation_d_un_compte()
    {
        var b = await BureauAsync();
        await using var _ = b.Pc;

        // Checks both the returned DTO and the stored row, so the change is persisted and not just
        // echoed.
        Assert.False((await b.Comptes.DefinirActifAsync(b.OffDiaa.Id, false)).EstActif);
        Assert.False((await b.Pc.Get<ICompteUtilisateurRepository>().GetByIdAsync(b.OffDiaa.Id))!.EstActif);
        Assert.True((await b.Comptes.DefinirActifAsync(b.OffDiaa.Id, true)).EstActif);
        Assert.True((await b.Pc.Get<ICompteUtilisateurRepository>().GetByIdAsync(b.OffDiaa.Id))!.EstActif);
    }

    [Fact]
    public async Task Deverrouillage_d_un_compte()
    {
        var b = await BureauAsync();
        await using var _ = b.Pc;
        await VerrouillerAsync(b.Pc, b.OffDiaa.Id);
        // The listing reports a lock that was set through the repository.
        Assert.True((await b.Comptes.ListAsync()).Single(c => c.Id == b.OffDiaa.Id).EstVerrouille);

        Assert.False((await b.Comptes.DeverrouillerAsync(b.OffDiaa.Id)).EstVerrouille);
        var stocke = await b.Pc.Get<ICompteUtilisateurRepository>().GetByIdAsync(b.OffDiaa.Id);
        // Unlocking clears the lock end time as well as the failure count.
        Assert.Null(stocke!.VerrouilleJusqua);
        Assert.Equal(0, stocke.EchecsConsecutifs);
    }

    [Fact]
    public async Task Administration_refusee_hors_du_role_et_du_perimetre()
    {
        var b = await BureauAsync();
        await using var _ = b.Pc;

        // A plain account with no administrative level is refused on role, even for an action on
        // its own account.
        b.OuvrirEnTantQue(b.OffDiaa, PlanificationSeedIds.Diaa);
        Assert.Equal("Réservé aux administrateurs des comptes.", await RefusAsync(() => b.Comptes.DeverrouillerAsync(b.OffDiaa.Id)));

        // chef.dops passes the role check as AdminComptes, but the DIAA lies outside the
        // operations division.
        b.OuvrirEnTantQue(b.ChefDops, PlanificationSeedIds.EmaaDivisionOperations);
        Assert.Equal("Compte introuvable ou hors de votre périmètre d'administration.",
            await RefusAsync(() => b.Comptes.DeverrouillerAsync(b.OffDiaa.Id)));
        // An unknown id gets the same message as an out-of-perimeter account.
        Assert.Equal("Compte introuvable ou hors de votre périmètre d'administration.",
            await RefusAsync(() => b.Comptes.DefinirActifAsync(Guid.NewGuid(), false)));
        // Creation is checked against the target post's structure.
        Assert.Equal("Ce poste est hors de votre périmètre d'administration.",
            await RefusAsync(() => Amorce.CreerCompteAsync(b.Pc, "autre@fac.example", b.PosteOffDiaa)));
        // Self-deactivation is refused even though the account is inside the actor's perimeter.
        Assert.Equal("Vous ne pouvez pas désactiver votre propre compte.",
            await RefusAsync(() => b.Comptes.DefinirActifAsync(b.ChefDops.Id, false)));
        Assert.Equal("Vous ne pouvez pas modifier votre propre poste ou vos propres droits.",
            await RefusAsync(() => b.Comptes.ModifierAsync(b.ChefDops.Id, new ModifierCompteRequest
            {
                PosteEmploiId = b.ChefDops.PosteEmploiId, NiveauAdministration = "AdminComptes", Grade = "COL",
            })));
    }

    [Fact]
    public async Task Politique_des_comptes_refuse_le_super_administrateur_et_le_retrait_de_droits()
    {
        var b = await BureauAsync();
        await using var _ = b.Pc;
        // Account with the reserved identifier, inserted through the repository because the
        // service refuses to grant the SuperAdmin role.
        var superAdmin = new CompteUtilisateur
        {
            Identifiant = PolitiqueComptes.IdentifiantSuperAdministrateur, Grade = "GAA", HashMotDePasse = "x",
            PosteEmploiId = b.PosteOffDiaa, NiveauAdministration = NiveauAdministration.SuperAdmin,
        };
        await b.Pc.Get<ICompteUtilisateurRepository>().AddAsync(superAdmin);

        Assert.Equal("Le compte du super-administrateur ne peut pas être désactivé.",
            await RefusAsync(() => b.Comptes.DefinirActifAsync(superAdmin.Id, false)));
        Assert.Equal("Le rôle de super-administrateur ne s'attribue pas depuis l'application.",
            await RefusAsync(() => Amorce.CreerCompteAsync(b.Pc, "promu@fac.example", b.PosteOffDiaa, "SuperAdmin")));
        // The duplicate check ignores case: OFF.diaa matches the existing off.diaa.
        Assert.Equal("L'identifiant « off.diaa@fac.example » est déjà utilisé.",
            await RefusAsync(() => Amorce.CreerCompteAsync(b.Pc, "OFF.diaa@fac.example", b.PosteOffDiaa)));
        // Accreditation names are validated against a known set.
        Assert.Equal("Accréditation inconnue : Tout.",
            await RefusAsync(() => Amorce.CreerCompteAsync(b.Pc, "autre@fac.example", b.PosteOffDiaa, "Aucun", "Tout")));

        // Un chef retire des droits : réservé au super-administrateur, que ce soit le niveau
        // attribué ou le niveau effectif (départ d'un poste de chef) qui baisse.
        b.OuvrirEnTantQue(b.ChefEm, PlanificationSeedIds.EmaaEtatMajor);
        // off.dops keeps its post but would lose its attributed AdminComptes level.
        Assert.Equal("Seul le super-administrateur retire des droits d'administration.",
            await RefusAsync(() => b.Comptes.ModifierAsync(b.OffDops.Id, new ModifierCompteRequest
            {
                PosteEmploiId = b.OffDops.PosteEmploiId, NiveauAdministration = "Aucun", Grade = "COL",
            })));
        // chef.dops would leave the chief post for an officer post. Its attributed level is
        // already Aucun, so the drop is only in the effective level.
        Assert.Equal("Seul le super-administrateur retire des droits d'administration.",
            await RefusAsync(() => b.Comptes.ModifierAsync(b.ChefDops.Id, new ModifierCompteRequest
            {
                PosteEmploiId = b.OffDops.PosteEmploiId, NiveauAdministration = "Aucun", Grade = "COL",
            })));
        // Deactivating an administrator counts as removing its rights.
        Assert.Equal("Seul le super-administrateur retire des droits d'administration.",
            await RefusAsync(() => b.Comptes.DefinirActifAsync(b.ChefDops.Id, false)));
        // The refused modification left the stored level unchanged.
        Assert.Equal("AdminComptes", (await b.Comptes.ListAsync()).Single(c => c.Id == b.OffDops.Id).NiveauAdministration);
    }

    /// <summary>Pose un verrou comme cinq échecs de connexion l'auraient fait.</summary>
    private static async Task VerrouillerAsync(PosteDeTest pc, Guid compteId)
    {
        var depot = pc.Get<ICompteUtilisateurRepository>();
        var compte = (await depot.GetByIdAsync(compteId))!;
        compte.EchecsConsecutifs = 3;
        // Uses the real UTC clock with a 15-minute margin, so the lock is still in force while the
        // test runs.
        compte.VerrouilleJusqua = DateTime.UtcNow.AddMinutes(15);
        await depot.UpdateAsync(compte);
    }
}
