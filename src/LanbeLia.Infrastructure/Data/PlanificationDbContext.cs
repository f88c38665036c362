/*
 * Maps the planning domain classes onto database tables with Entity Framework Core, and seeds a
 * starting organisation, a nomenclature and two activity lines. OnModelCreating runs one static
 * configuration method per entity group. Each method sets table names, keys, length limits, unique
 * indexes, enum-to-text conversions and delete rules. SeedData then adds rows keyed by fixed ids,
 * and those rows refer to each other through foreign key values, so ids must match across
 * structures, posts, nomenclature elements, settings and activity lines.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using Microsoft.EntityFrameworkCore;

namespace LanbeLia.Infrastructure.Data;

/// <summary>
/// The only constructor takes options, so whoever builds those options chooses the provider and
/// connection. The DbSet properties below expose each mapped entity for queries and changes.
/// </summary>
public sealed class PlanificationDbContext : DbContext
{
    /// <summary>
    /// Because this is a const, its value is copied into any assembly that reads it at compile
    /// time. A change reaches those callers only after they are rebuilt.
    /// </summary>
    public const string DatabaseFileName = "planification.db";

    public PlanificationDbContext(DbContextOptions<PlanificationDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Each set is an expression-bodied property that calls Set&lt;T&gt;(), so no field is stored
    /// and every access asks the context for the set of that entity type.
    /// </summary>
    public DbSet<LigneActivitePlanifiee> Activites => Set<LigneActivitePlanifiee>();

    public DbSet<LigneActiviteResponsable> LigneResponsables => Set<LigneActiviteResponsable>();

    public DbSet<StructureOrganisationnelle> Structures => Set<StructureOrganisationnelle>();

    public DbSet<ElementNomenclature> Nomenclature => Set<ElementNomenclature>();

    public DbSet<ParametresLocaux> Parametres => Set<ParametresLocaux>();

    public DbSet<PosteEmploi> Postes => Set<PosteEmploi>();

    public DbSet<TachePersonnelle> TachesPersonnelles => Set<TachePersonnelle>();

    public DbSet<EtapeTache> TacheEtapes => Set<EtapeTache>();

    public DbSet<CompteUtilisateur> Comptes => Set<CompteUtilisateur>();

    public DbSet<GradePersonnalise> GradesPersonnalises => Set<GradePersonnalise>();

    /// <summary>
    /// Structures are configured first and seeding comes last, after every key, conversion and
    /// relationship the seed rows rely on has been declared.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ConfigureStructures(modelBuilder);
        ConfigureNomenclature(modelBuilder);
        ConfigureParametres(modelBuilder);
        ConfigureActivites(modelBuilder);
        ConfigureLigneResponsables(modelBuilder);
        ConfigurePostes(modelBuilder);
        ConfigureTachesPersonnelles(modelBuilder);
        ConfigureComptes(modelBuilder);
        ConfigureGrades(modelBuilder);
        SeedData(modelBuilder);
    }

    /// <summary>
    /// Grade rows get a required code of at most three characters that is unique across the table,
    /// so adding a second grade with an existing code fails when the changes are saved.
    /// </summary>
    private static void ConfigureGrades(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<GradePersonnalise>();
        b.ToTable("GradesPersonnalises");
        b.HasKey(x => x.Id);
        b.Property(x => x.Code).HasMaxLength(3).IsRequired();
        b.Property(x => x.Libelle).HasMaxLength(64).IsRequired();
        b.Property(x => x.Categorie).HasMaxLength(32).IsRequired();
        b.HasIndex(x => x.Code).IsUnique();
    }

    /// <summary>
    /// Structures form a self-referencing tree through ParentId. A null ParentId marks a root, as
    /// the seeded ministry row shows.
    /// </summary>
    private static void ConfigureStructures(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<StructureOrganisationnelle>();
        b.ToTable("Structures");
        b.HasKey(x => x.Id);
        b.Property(x => x.Sigle).HasMaxLength(32).IsRequired();
        b.Property(x => x.Libelle).HasMaxLength(256).IsRequired();
        // The enum is stored by member name rather than by number, so names must fit in 32
        // characters. A row holding a name that no longer exists in the enum cannot be read back.
        b.Property(x => x.TypeStructure).HasConversion<string>().HasMaxLength(32);
        // In the seed, order values restart under each parent. For example, EMAA-EM has 0 and
        // DPMAA has 1 under the same EMAA parent.
        b.Property(x => x.OrdreAffichage).HasDefaultValue(0);
        // The defaults Subordonne, Gauche and true are database defaults. A value equal to the CLR
        // default may be left out of the INSERT, which leaves the column default in effect.
        b.Property(x => x.Rattachement).HasConversion<string>().HasMaxLength(16).HasDefaultValue(Rattachement.Subordonne);
        b.Property(x => x.Cote).HasConversion<string>().HasMaxLength(16).HasDefaultValue(CoteAppui.Gauche);
        b.Property(x => x.EmpilementVerticalFeuilles).HasDefaultValue(true);
        // Sigle must be unique across all structures, inactive ones included, because the index
        // has no filter.
        b.HasIndex(x => x.Sigle).IsUnique();
        // Restrict means a structure that still has children cannot be deleted. The children must
        // be moved or removed first.
        b.HasOne(x => x.Parent)
            .WithMany(x => x.Enfants)
            .HasForeignKey(x => x.ParentId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// Nomenclature elements form a second tree. In the seed, CodeComplet is the parent's code plus
    /// a dot and SegmentLocal, and Niveau counts the segments: "2.1.1" has parent "2.1", segment
    /// "1" and level 3.
    /// </summary>
    private static void ConfigureNomenclature(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<ElementNomenclature>();
        b.ToTable("Nomenclature");
        b.HasKey(x => x.Id);
        b.Property(x => x.CodeComplet).HasMaxLength(64).IsRequired();
        b.Property(x => x.SegmentLocal).HasMaxLength(16).IsRequired();
        b.Property(x => x.Libelle).HasMaxLength(512).IsRequired();
        // Uniqueness sits on CodeComplet, not SegmentLocal. Many elements share segment "1", but
        // each full code appears once.
        b.HasIndex(x => x.CodeComplet).IsUnique();
        // EstFeuillePlanification has no column, so it is never saved and cannot appear in a query
        // that has to be translated to SQL.
        b.Ignore(x => x.EstFeuillePlanification);
        // As with structures, an element with children cannot be deleted until those children are
        // handled.
        b.HasOne(x => x.Parent)
            .WithMany(x => x.Enfants)
            .HasForeignKey(x => x.ParentId)
            .OnDelete(DeleteBehavior.Restrict);
        // The author structure has no inverse collection. Restrict stops the deletion of any
        // structure that authored an element.
        b.HasOne(x => x.StructureAuteur)
            .WithMany()
            .HasForeignKey(x => x.StructureAuteurId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// Settings name an active structure and an active post. The seed stores a single row with Id
    /// 1.
    /// </summary>
    private static void ConfigureParametres(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<ParametresLocaux>();
        b.ToTable("ParametresLocaux");
        b.HasKey(x => x.Id);
        b.Property(x => x.Lieu).HasMaxLength(128);
        b.Property(x => x.PrefixeReference).HasMaxLength(64);
        // Both links use Restrict, so the structure and post named in the settings cannot be
        // deleted while the settings point at them.
        b.HasOne(x => x.StructureActive)
            .WithMany()
            .HasForeignKey(x => x.StructureActiveId)
            .OnDelete(DeleteBehavior.Restrict);
        b.HasOne(x => x.PosteActif)
            .WithMany()
            .HasForeignKey(x => x.PosteActifId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// Activity lines keep their own text copies of codes and labels, alongside optional links to a
    /// nomenclature element and to an owning structure.
    /// </summary>
    private static void ConfigureActivites(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<LigneActivitePlanifiee>();
        b.ToTable("Activites");
        b.HasKey(x => x.Id);
        // In the seed, CodeHierarchique equals the CodeComplet of the linked element, for example
        // "1.1.1" for the line tied to action 1.1.1.
        b.Property(x => x.CodeHierarchique).HasMaxLength(32).IsRequired();
        b.Property(x => x.CategorieTitre).HasMaxLength(256).IsRequired();
        b.Property(x => x.Activite).HasMaxLength(512).IsRequired();
        b.Property(x => x.TacheDetail).HasMaxLength(1024).IsRequired();
        b.Property(x => x.StructureResponsable).HasMaxLength(128).IsRequired();
        b.Property(x => x.IndicateurPerformance).HasMaxLength(256).IsRequired();
        // A string default takes effect when the inserted value is null: a line saved with
        // UniteMesure left null is stored as "Nombre".
        b.Property(x => x.UniteMesure).HasMaxLength(64).HasDefaultValue("Nombre");
        b.Property(x => x.CibleReference).HasMaxLength(32).IsRequired();
        b.Property(x => x.MoyensVerification).HasMaxLength(256);
        b.Property(x => x.SourceFonds).HasMaxLength(256);
        // The seed fills this with twelve comma-separated letters, which is 23 characters and well
        // under the limit of 64.
        b.Property(x => x.MoisPlanifies).HasMaxLength(64).IsRequired();
        b.Property(x => x.SourceVerificationObtenue).HasMaxLength(256);
        b.Property(x => x.CommentairesJustificatifs).HasMaxLength(2048);
        // Stored as the enum member name, for example NonCommence for both seeded lines.
        b.Property(x => x.Statut).HasConversion<string>().HasMaxLength(32);
        // CibleAnnuelle and MoisActifs have no columns, so they are not saved and cannot be used
        // in queries translated to SQL.
        b.Ignore(x => x.CibleAnnuelle);
        b.Ignore(x => x.MoisActifs);
        // SetNull keeps the line when its nomenclature element is deleted. NomenclatureId becomes
        // null, while the copied code and label text stay as they were.
        b.HasOne(x => x.Nomenclature)
            .WithMany()
            .HasForeignKey(x => x.NomenclatureId)
            .OnDelete(DeleteBehavior.SetNull);
        // In the same way, deleting the owning structure leaves the line in place with a null
        // StructureProprietaireId.
        b.HasOne(x => x.StructureProprietaire)
            .WithMany()
            .HasForeignKey(x => x.StructureProprietaireId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    /// <summary>
    /// This join table links an activity line to each structure listed as responsible for it.
    /// </summary>
    private static void ConfigureLigneResponsables(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<LigneActiviteResponsable>();
        b.ToTable("LigneActiviteResponsables");
        // The composite key of line and structure allows each structure at most once per line, and
        // a duplicate pair fails on save.
        b.HasKey(x => new { x.LigneId, x.StructureId });
        // Deleting a line also deletes its responsibility rows.
        b.HasOne(x => x.Ligne)
            .WithMany(x => x.Responsables)
            .HasForeignKey(x => x.LigneId)
            .OnDelete(DeleteBehavior.Cascade);
        // A structure still named as responsible on any line cannot be deleted.
        b.HasOne(x => x.Structure)
            .WithMany()
            .HasForeignKey(x => x.StructureId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// Each post points at two structures, its own and one named through
    /// PerimetreLectureStructureId. Both links use Restrict, so neither structure can be deleted
    /// while a post refers to it.
    /// </summary>
    private static void ConfigurePostes(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<PosteEmploi>();
        b.ToTable("Postes");
        b.HasKey(x => x.Id);
        b.Property(x => x.Code).HasMaxLength(64).IsRequired();
        b.Property(x => x.Intitule).HasMaxLength(256).IsRequired();
        // Attributions holds several duties in one text value; the seed joins three of them with
        // newline characters.
        b.Property(x => x.Attributions).HasMaxLength(4000).IsRequired();
        b.Property(x => x.OrdreAffichage).HasDefaultValue(0);
        // Post codes are unique, for example EMAA-DOPS-CHEF for the seeded post.
        b.HasIndex(x => x.Code).IsUnique();
        b.HasOne(x => x.Structure)
            .WithMany()
            .HasForeignKey(x => x.StructureId)
            .OnDelete(DeleteBehavior.Restrict);
        // In the seed, this second structure sits two levels above the post's own. The post is in
        // EMAA-DOPS (level 5) under EMAA-EM (level 4), while this link points at EMAA (level 3).
        b.HasOne(x => x.PerimetreLecture)
            .WithMany()
            .HasForeignKey(x => x.PerimetreLectureStructureId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// Personal tasks belong to a post and own a list of steps, which are mapped in the same
    /// method.
    /// </summary>
    private static void ConfigureTachesPersonnelles(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<TachePersonnelle>();
        b.ToTable("TachesPersonnelles");
        b.HasKey(x => x.Id);
        b.Property(x => x.Titre).HasMaxLength(256).IsRequired();
        b.Property(x => x.Description).HasMaxLength(4000).IsRequired();
        b.Property(x => x.DonneurOrdre).HasMaxLength(256).IsRequired();
        b.Property(x => x.Reference).HasMaxLength(128).IsRequired();
        // Both enums are stored as member names, which must fit in 16 characters.
        b.Property(x => x.Priorite).HasConversion<string>().HasMaxLength(16);
        b.Property(x => x.Statut).HasConversion<string>().HasMaxLength(16);
        // This index on the owning post is not unique, so several tasks can share one post.
        b.HasIndex(x => x.PosteProprietaireId);
        // A post that still owns tasks cannot be deleted.
        b.HasOne(x => x.PosteProprietaire)
            .WithMany()
            .HasForeignKey(x => x.PosteProprietaireId)
            .OnDelete(DeleteBehavior.Restrict);

        var e = modelBuilder.Entity<EtapeTache>();
        e.ToTable("TacheEtapes");
        e.HasKey(x => x.Id);
        e.Property(x => x.Libelle).HasMaxLength(512).IsRequired();
        // Cascade removes a task's steps along with the task, so no step is left pointing at a
        // missing task.
        e.HasOne(x => x.Tache)
            .WithMany(x => x.Etapes)
            .HasForeignKey(x => x.TacheId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    /// <summary>
    /// User accounts have a unique login, a column for the password hash and a link to a post.
    /// </summary>
    private static void ConfigureComptes(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<CompteUtilisateur>();
        b.ToTable("ComptesUtilisateurs");
        b.HasKey(x => x.Id);
        b.Property(x => x.Identifiant).HasMaxLength(128).IsRequired();
        b.Property(x => x.NomAffiche).HasMaxLength(128).IsRequired();
        b.Property(x => x.Grade).HasMaxLength(64).IsRequired();
        b.Property(x => x.HashMotDePasse).HasMaxLength(256).IsRequired();
        // Stored by member name, at most 16 characters.
        b.Property(x => x.NiveauAdministration).HasConversion<string>().HasMaxLength(16);
        // The unique index makes a second account with the same Identifiant fail on save.
        b.HasIndex(x => x.Identifiant).IsUnique();
        b.HasIndex(x => x.PosteEmploiId);
        // A post linked from any account cannot be deleted. The non-unique index above lets
        // several accounts share one post.
        b.HasOne(x => x.PosteEmploi)
            .WithMany()
            .HasForeignKey(x => x.PosteEmploiId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    /// <summary>
    /// HasData rows go into migrations rather than being inserted at run time. Each row needs its
    /// key set and must link through foreign key values, not navigation properties. Editing a value
    /// here produces an update in the next migration.
    /// </summary>
    private static void SeedData(ModelBuilder modelBuilder)
    {
        // Seeded structures form a tree in which Niveau is always the parent's level plus one. MDN
        // is at 1 and CEMGA at 2, EMAA and COMZ-N are at 3, five units under EMAA are at 4, and
        // EMAA-DOPS is at 5 under EMAA-EM.
        modelBuilder.Entity<StructureOrganisationnelle>().HasData(
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Ministere,
                Sigle = "MDN",
                Libelle = "Ministère de la Défense Nationale",
                Niveau = 1,
                TypeStructure = TypeStructure.Ministere,
                ParentId = null,
                EstActive = true,
                OrdreAffichage = 1
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Cemga,
                Sigle = "CEMGA",
                Libelle = "Chef d'État-Major Général des Forces Armées Congolaises",
                Niveau = 2,
                TypeStructure = TypeStructure.Cemga,
                ParentId = PlanificationSeedIds.Ministere,
                EstActive = true,
                OrdreAffichage = 1
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Emaa,
                Sigle = "EMAA",
                Libelle = "État-Major de l'Armée de l'Air",
                Niveau = 3,
                TypeStructure = TypeStructure.EtatMajorArmee,
                ParentId = PlanificationSeedIds.Cemga,
                EstActive = true,
                OrdreAffichage = 1
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.ZoneStub,
                Sigle = "COMZ-N",
                Libelle = "Commandement de Zone Nord (stub)",
                Niveau = 3,
                TypeStructure = TypeStructure.CommandementZone,
                ParentId = PlanificationSeedIds.Cemga,
                EstActive = true,
                OrdreAffichage = 2
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Dpmaa,
                Sigle = "DPMAA",
                Libelle = "Direction de la Planification et des Moyens de l'Armée de l'Air",
                Niveau = 4,
                TypeStructure = TypeStructure.ServiceOperatif,
                ParentId = PlanificationSeedIds.Emaa,
                EstActive = true,
                OrdreAffichage = 1
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Diaa,
                Sigle = "DIAA",
                Libelle = "Direction de l'Instruction de l'Armée de l'Air",
                Niveau = 4,
                TypeStructure = TypeStructure.ServiceOperatif,
                ParentId = PlanificationSeedIds.Emaa,
                EstActive = true,
                OrdreAffichage = 2
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Dsmaa,
                Sigle = "DSMAA",
                Libelle = "Direction du Service de Santé de l'Armée de l'Air",
                Niveau = 4,
                TypeStructure = TypeStructure.ServiceOperatif,
                ParentId = PlanificationSeedIds.Emaa,
                EstActive = true,
                OrdreAffichage = 3
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.Ba,
                Sigle = "BA",
                Libelle = "Base Aérienne",
                Niveau = 4,
                TypeStructure = TypeStructure.ServiceOperatif,
                ParentId = PlanificationSeedIds.Emaa,
                EstActive = true,
                OrdreAffichage = 4
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.EmaaEtatMajor,
                Sigle = "EMAA-EM",
                Libelle = "État-Major de l'Armée de l'Air (organique)",
                Niveau = 4,
                TypeStructure = TypeStructure.EtatMajorOrganique,
                ParentId = PlanificationSeedIds.Emaa,
                EstActive = true,
                OrdreAffichage = 0
            },
            new StructureOrganisationnelle
            {
                Id = PlanificationSeedIds.EmaaDivisionOperations,
                Sigle = "EMAA-DOPS",
                Libelle = "Division Opérations",
                Niveau = 5,
                TypeStructure = TypeStructure.Division,
                ParentId = PlanificationSeedIds.EmaaEtatMajor,
                EstActive = true,
                OrdreAffichage = 1
            });

        // The only seeded post is the one the settings row names as active, so both rows must keep
        // the same id.
        modelBuilder.Entity<PosteEmploi>().HasData(
            new PosteEmploi
            {
                Id = PlanificationSeedIds.PosteChefDivisionOperations,
                Code = "EMAA-DOPS-CHEF",
                Intitule = "Chef de la Division Opérations (planificateur)",
                StructureId = PlanificationSeedIds.EmaaDivisionOperations,
                PerimetreLectureStructureId = PlanificationSeedIds.Emaa,
                EstChefStructure = true,
                Attributions = "Assurer la cohérence de l'ensemble des planifications de l'Armée de l'Air\n"
                               + "Lire la planification de l'EMAA et des unités subordonnées\n"
                               + "Suivre les tâches confiées par le Chef d'État-Major",
                EstActif = true,
                OrdreAffichage = 1
            });

        // The seed has three domains at level 1 authored by the ministry, two axes at level 2
        // authored by CEMGA, and two actions at level 3 authored by EMAA. Domain 3 has no
        // children.
        modelBuilder.Entity<ElementNomenclature>().HasData(
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Domaine1,
                CodeComplet = "1",
                SegmentLocal = "1",
                Niveau = 1,
                Libelle = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
                ParentId = null,
                StructureAuteurId = PlanificationSeedIds.Ministere
            },
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Domaine2,
                CodeComplet = "2",
                SegmentLocal = "2",
                Niveau = 1,
                Libelle = "DOMAINE 2 : FORMATION ET ENTRAINEMENT",
                ParentId = null,
                StructureAuteurId = PlanificationSeedIds.Ministere
            },
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Domaine3,
                CodeComplet = "3",
                SegmentLocal = "3",
                Niveau = 1,
                Libelle = "DOMAINE 3 : LOGISTIQUE ET SOUTIEN",
                ParentId = null,
                StructureAuteurId = PlanificationSeedIds.Ministere
            },
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Axe11,
                CodeComplet = "1.1",
                SegmentLocal = "1",
                Niveau = 2,
                Libelle = "1.1. Appliquer rigoureusement le règlement de discipline générale",
                ParentId = PlanificationSeedIds.Domaine1,
                StructureAuteurId = PlanificationSeedIds.Cemga
            },
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Axe21,
                CodeComplet = "2.1",
                SegmentLocal = "1",
                Niveau = 2,
                Libelle = "2.1. Moderniser les dispositifs pédagogiques",
                ParentId = PlanificationSeedIds.Domaine2,
                StructureAuteurId = PlanificationSeedIds.Cemga
            },
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Action111,
                CodeComplet = "1.1.1",
                SegmentLocal = "1",
                Niveau = 3,
                Libelle = "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC",
                ParentId = PlanificationSeedIds.Axe11,
                StructureAuteurId = PlanificationSeedIds.Emaa
            },
            new ElementNomenclature
            {
                Id = PlanificationSeedIds.Action211,
                CodeComplet = "2.1.1",
                SegmentLocal = "1",
                Niveau = 3,
                Libelle = "2.1.1. Actualiser les modules de management",
                ParentId = PlanificationSeedIds.Axe21,
                StructureAuteurId = PlanificationSeedIds.Emaa
            });

        // The settings point at EMAA as the active structure and at the seeded post, which sits
        // inside EMAA's subtree.
        modelBuilder.Entity<ParametresLocaux>().HasData(
            new ParametresLocaux
            {
                Id = 1,
                StructureActiveId = PlanificationSeedIds.Emaa,
                AnneePlanification = 2026,
                Lieu = "Brazzaville",
                PrefixeReference = "FAC/EMAA/EM.-",
                PosteActifId = PlanificationSeedIds.PosteChefDivisionOperations
            });

        modelBuilder.Entity<LigneActivitePlanifiee>().HasData(
            new LigneActivitePlanifiee
            {
                Id = PlanificationSeedIds.Ligne111,
                NomenclatureId = PlanificationSeedIds.Action111,
                StructureProprietaireId = PlanificationSeedIds.Emaa,
                CodeHierarchique = "1.1.1",
                CategorieTitre = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
                Activite = "1.1. Appliquer rigoureusement le règlement de discipline générale",
                TacheDetail = "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC",
                StructureResponsable = "DPMAA",
                IndicateurPerformance = "Nombre de rapports réalisés",
                UniteMesure = "Nombre",
                CibleReference = "01",
                MoyensVerification = "Compte-rendu",
                SourceFonds = "Programmation Budgétaire",
                MoisPlanifies = "J,F,M,A,M,J,J,A,S,O,N,D",
                CibleT1 = 1,
                CibleT2 = 1,
                CibleT3 = 1,
                CibleT4 = 1,
                ResultatAttenduPeriode = 1,
                ResultatObtenuPeriode = 0,
                Statut = StatutExecution.NonCommence,
                SourceVerificationObtenue = string.Empty,
                CommentairesJustificatifs = string.Empty
            },
            new LigneActivitePlanifiee
            {
                Id = PlanificationSeedIds.Ligne211,
                NomenclatureId = PlanificationSeedIds.Action211,
                StructureProprietaireId = PlanificationSeedIds.Emaa,
                CodeHierarchique = "2.1.1",
                CategorieTitre = "DOMAINE 2 : FORMATION ET ENTRAINEMENT",
                Activite = "2.1. Moderniser les dispositifs pédagogiques",
                TacheDetail = "2.1.1. Actualiser les modules de management",
                StructureResponsable = "DIAA, BA",
                IndicateurPerformance = "Nombre de programmes élaborés",
                UniteMesure = "Nombre",
                CibleReference = "01",
                MoyensVerification = "Compte-rendu",
                SourceFonds = "Programmation Budgétaire",
                MoisPlanifies = "J,F,M,A,M,J,J,A,S,O,N,D",
                CibleT1 = 1,
                CibleT2 = 0,
                CibleT3 = 0,
                CibleT4 = 0,
                ResultatAttenduPeriode = 1,
                ResultatObtenuPeriode = 0,
                Statut = StatutExecution.NonCommence,
                SourceVerificationObtenue = string.Empty,
                CommentairesJustificatifs = string.Empty
            });

        modelBuilder.Entity<LigneActiviteResponsable>().HasData(
            new LigneActiviteResponsable
            {
                LigneId = PlanificationSeedIds.Ligne111,
                StructureId = PlanificationSeedIds.Dpmaa
            },
            new LigneActiviteResponsable
            {
                LigneId = PlanificationSeedIds.Ligne211,
                StructureId = PlanificationSeedIds.Diaa
            },
            new LigneActiviteResponsable
            {
                LigneId = PlanificationSeedIds.Ligne211,
                StructureId = PlanificationSeedIds.Ba
            });
    }
}
