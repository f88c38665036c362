/*
 * Static helpers for the account and login tests. OuvrirSuperAdmin opens a super-administrator
 * session without any stored account. AjouterPosteAsync and DesactiverPosteAsync write posts
 * straight to the database. CreerCompteAsync goes through the account service, which runs under
 * whatever session is open, so callers open one first.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Comptes;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;
using LanbeLia.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace LanbeLia.Tests.Planification;

/// <summary>
/// Mise en place commune : la session du super-administrateur
/// (aucun compte n'existe sur une base neuve), des postes et des comptes sur l'organigramme
/// amorcé par les migrations.
/// </summary>
internal static class Amorce
{
    /// <summary>
    /// Password given to every account made by CreerCompteAsync; the login tests sign in with it,
    /// and it is accepted where weak passwords are refused.
    /// </summary>
    public const string MotDePasse = "Xq7!Plan-Annuel-26";

    /// <summary>
    /// Opens the session on the seeded chief post under the reserved super-administrator
    /// identifier, with a fresh account id that matches no stored row.
    /// </summary>
    public static void OuvrirSuperAdmin(PosteDeTest pc)
        => pc.Get<ISessionUtilisateur>().Ouvrir(PlanificationSeedIds.PosteChefDivisionOperations, Guid.NewGuid(),
            PolitiqueComptes.IdentifiantSuperAdministrateur, NiveauAdministration.SuperAdmin);

    public static async Task<Guid> AjouterPosteAsync(PosteDeTest pc, string code, Guid structureId, bool chef = false)
    {
        var db = pc.Get<PlanificationDbContext>();
        var poste = new PosteEmploi { Code = code, Intitule = "Poste " + code, StructureId = structureId, EstChefStructure = chef };
        db.Postes.Add(poste);
        await db.SaveChangesAsync();
        // Detaching drops the tracked copy, so a later ExecuteUpdateAsync, which bypasses the
        // change tracker, cannot leave a stale tracked instance in this context.
        db.Entry(poste).State = EntityState.Detached;
        return poste.Id;
    }

    /// <summary>
    /// Bulk update run in the database without loading the entity; an unknown id updates zero rows
    /// and raises nothing.
    /// </summary>
    public static Task DesactiverPosteAsync(PosteDeTest pc, Guid posteId)
        => pc.Get<PlanificationDbContext>().Postes.Where(p => p.Id == posteId)
            .ExecuteUpdateAsync(s => s.SetProperty(p => p.EstActif, false));

    /// <summary>
    /// Without accreditations the account gets Planification only; niveau is the enum name as text,
    /// "Aucun" by default.
    /// </summary>
    public static Task<CompteUtilisateurDto> CreerCompteAsync(PosteDeTest pc, string identifiant, Guid posteId,
        string niveau = "Aucun", params string[] accreditations)
        => pc.Get<ICompteUtilisateurService>().CreerAsync(new CreerCompteRequest
        {
            Identifiant = identifiant,
            MotDePasse = MotDePasse,
            PosteEmploiId = posteId,
            NomAffiche = "Titulaire " + identifiant,
            Grade = "COL",
            NiveauAdministration = niveau,
            Accreditations = accreditations.Length == 0 ? ["Planification"] : accreditations,
        });
}
