/*
 * Checks that a session opened with an administration level and a set of accreditations reports
 * its flags and access rights as each row of the theory expects. Each row opens a fresh session,
 * then compares both admin flags, the stored accreditations and three AAcces requests.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Domain.Enums;

namespace LanbeLia.Tests.Application;

public sealed class SessionUtilisateurTests
{
    /// <summary>
    /// Rows: Aucun gives neither flag, AdminComptes gives administrator only, and SuperAdmin gives
    /// both flags even though no accreditation is passed.
    /// </summary>
    [Theory]
    [InlineData(NiveauAdministration.Aucun, Accreditations.Planification | Accreditations.Annuaire, false, false)]
    [InlineData(NiveauAdministration.AdminComptes, Accreditations.Planification | Accreditations.Annuaire, true, false)]
    [InlineData(NiveauAdministration.SuperAdmin, Accreditations.Aucune, true, true)]
    public void Les_droits_de_la_session_suivent_le_niveau_et_les_accreditations(
        NiveauAdministration niveau, Accreditations accreditations, bool administrateur, bool superAdmin)
    {
        ISessionUtilisateur session = new SessionUtilisateur();

        session.Ouvrir(Guid.NewGuid(), Guid.NewGuid(), "compte@fac.example", niveau, accreditations);

        Assert.Equal((administrateur, superAdmin), (session.EstAdministrateur, session.EstSuperAdmin));
        // Le super-administrateur reçoit toutes les accréditations, quelles que soient celles passées.
        Assert.Equal(superAdmin ? Accreditations.Toutes : accreditations, session.Accreditations);
        // This holds in every row: the first two rows pass Planification|Annuaire, and the
        // SuperAdmin row receives Toutes.
        Assert.True(session.AAcces(Accreditations.Planification | Accreditations.Annuaire));
        Assert.Equal(superAdmin, session.AAcces(Accreditations.Messagerie));
        // Planification is held here but Administration is not, so the test expects refusal
        // outside SuperAdmin: a combined request is granted only when every requested flag is
        // held.
        Assert.Equal(superAdmin, session.AAcces(Accreditations.Planification | Accreditations.Administration));
    }
}
