/*
 * Holds EF Core's recorded model of PlanificationDbContext: its entities' columns, keys, indexes,
 * seeded rows and relationships. When a migration is added, EF Core compares the context's current
 * model with this one and writes only the differences, so a hand edit here changes what the next
 * migration contains. BuildModel walks the same entity names three times: first columns, keys,
 * indexes, tables and seed rows; then foreign keys with their delete rules; then the collection
 * navigations on the principal side. Entities are named by string rather than by type, so the
 * recorded model stands apart from the domain classes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using LanbeLia.Infrastructure.Data;

#nullable disable

namespace LanbeLia.Infrastructure.Data.Migrations
{
    [DbContext(typeof(PlanificationDbContext))]
    partial class PlanificationDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Replays the recorded model onto the builder EF Core passes in. Nothing here reads the
        /// domain classes, so a property renamed on an entity is not reflected in this model until
        /// a new migration is added. The difference between this model and the context's model is
        /// what that migration will contain.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Annotation naming the EF Core version that last wrote this model; it affects no
            // table or column.
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            // CompteUtilisateur rows in ComptesUtilisateurs. Throughout this model, Guid and
            // DateTime columns use the TEXT store type and bool columns use INTEGER.
            modelBuilder.Entity("LanbeLia.Domain.Models.CompteUtilisateur", b =>
                {
                    // ValueGeneratedOnAdd on a Guid key lets EF Core assign a fresh Guid when an
                    // entity is added with Id still Guid.Empty, so callers need not set it. Seeded
                    // rows elsewhere supply their Ids explicitly.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Plain INTEGER with no default and no range in this model, so an unset
                    // property is written as 0, like any other int.
                    b.Property<int>("Accreditations")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("DateCreation")
                        .HasColumnType("TEXT");

                    // Nullable, unlike DateCreation, so an account row can exist with no value
                    // here. DateCreation has no store default and is written from whatever the
                    // entity holds.
                    b.Property<DateTime?>("DerniereConnexion")
                        .HasColumnType("TEXT");

                    // DoitChangerMotDePasse and EstActif are non-nullable bools with no store
                    // default, so each insert writes the entity's current value, which is false
                    // when left unset.
                    b.Property<bool>("DoitChangerMotDePasse")
                        .HasColumnType("INTEGER");

                    // Non-nullable int with no default and no check in the model, so any int
                    // value, including a negative one, is accepted.
                    b.Property<int>("EchecsConsecutifs")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER");

                    // IsRequired makes this a NOT NULL column and HasMaxLength records the limit
                    // in the model. Each required string in this snapshot follows the same
                    // pattern.
                    b.Property<string>("Grade")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Required, with room for up to 256 characters. The model stores the text as
                    // given and applies no format of its own.
                    b.Property<string>("HashMotDePasse")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Identifiant is the only CompteUtilisateur column with a unique index, which
                    // is declared below. It therefore identifies an account apart from its Guid
                    // key.
                    b.Property<string>("Identifiant")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // NiveauAdministration is kept as text of at most 16 characters rather than as
                    // a number, so its values are stored and compared as strings.
                    b.Property<string>("NiveauAdministration")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<string>("NomAffiche")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Required foreign key to a PosteEmploi row. The relationship pass below makes
                    // it Restrict, so the account must point to an existing poste, and that poste
                    // cannot be deleted while the account exists.
                    b.Property<Guid>("PosteEmploiId")
                        .HasColumnType("TEXT");

                    // Nullable, so an account carries no value here until one is assigned. Nothing
                    // in the model links it to EchecsConsecutifs.
                    b.Property<DateTime?>("VerrouilleJusqua")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Unique index: when SaveChanges runs, the database rejects an insert or
                    // update that gives an account an Identifiant already used by another row.
                    b.HasIndex("Identifiant")
                        .IsUnique();

                    // Non-unique index on the foreign key, so several accounts may share one poste
                    // while lookups by poste still use an index.
                    b.HasIndex("PosteEmploiId");

                    b.ToTable("ComptesUtilisateurs");
                });

            // ElementNomenclature rows form a tree through ParentId, and each row also records the
            // structure that authored it.
            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // CodeComplet is the full dotted code and is unique across the whole table,
                    // whereas SegmentLocal holds only the last part. In the seeded rows,
                    // CodeComplet equals the parent's CodeComplet, a dot and SegmentLocal; for
                    // example, "1.1" plus "." plus "1" gives "1.1.1".
                    b.Property<string>("CodeComplet")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    // Depth in the tree. The seeded roots have Niveau 1 and no parent, their
                    // children have 2 and their grandchildren 3. Nothing in the model checks
                    // Niveau against the parent's value.
                    b.Property<int>("Niveau")
                        .HasColumnType("INTEGER");

                    // Nullable because roots have no parent. The Restrict rule in the relationship
                    // pass refuses to delete an element that still has children.
                    b.Property<Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentLocal")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    // Required link to the authoring StructureOrganisationnelle. In the seed, each
                    // element's Niveau matches its author's Niveau: level 1 elements are authored
                    // by MDN, level 2 by CEMGA and level 3 by EMAA.
                    b.Property<Guid>("StructureAuteurId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // CodeComplet is unique. When codes are built from the parent's code plus
                    // SegmentLocal, two siblings with the same SegmentLocal would therefore
                    // collide, and the second insert would fail.
                    b.HasIndex("CodeComplet")
                        .IsUnique();

                    // The indexes on ParentId and StructureAuteurId back the two foreign keys, so
                    // fetching an element's children, or every element of one author, uses an
                    // index.
                    b.HasIndex("ParentId");

                    b.HasIndex("StructureAuteurId");

                    b.ToTable("Nomenclature");

                    // Seven rows: the roots "1", "2" and "3", then "1.1" and "2.1" under roots 1
                    // and 2, then "1.1.1" and "2.1.1" under those. Each ParentId and
                    // StructureAuteurId names a seeded row, or the foreign keys would fail on
                    // insert. At levels 2 and 3, each Libelle starts with its CodeComplet followed
                    // by a dot.
                    b.HasData(
                        new
                        {
                            Id = new Guid("c1000001-0001-4001-8001-000000000001"),
                            CodeComplet = "1",
                            Libelle = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
                            Niveau = 1,
                            SegmentLocal = "1",
                            StructureAuteurId = new Guid("b1000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            Id = new Guid("c1000002-0002-4002-8002-000000000002"),
                            CodeComplet = "2",
                            Libelle = "DOMAINE 2 : FORMATION ET ENTRAINEMENT",
                            Niveau = 1,
                            SegmentLocal = "2",
                            StructureAuteurId = new Guid("b1000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            Id = new Guid("c1000003-0003-4003-8003-000000000003"),
                            CodeComplet = "3",
                            Libelle = "DOMAINE 3 : LOGISTIQUE ET SOUTIEN",
                            Niveau = 1,
                            SegmentLocal = "3",
                            StructureAuteurId = new Guid("b1000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            Id = new Guid("c2000011-0011-4011-8011-000000000011"),
                            CodeComplet = "1.1",
                            Libelle = "1.1. Appliquer rigoureusement le règlement de discipline générale",
                            Niveau = 2,
                            ParentId = new Guid("c1000001-0001-4001-8001-000000000001"),
                            SegmentLocal = "1",
                            StructureAuteurId = new Guid("b2000002-0002-4002-8002-000000000002")
                        },
                        new
                        {
                            Id = new Guid("c2000021-0021-4021-8021-000000000021"),
                            CodeComplet = "2.1",
                            Libelle = "2.1. Moderniser les dispositifs pédagogiques",
                            Niveau = 2,
                            ParentId = new Guid("c1000002-0002-4002-8002-000000000002"),
                            SegmentLocal = "1",
                            StructureAuteurId = new Guid("b2000002-0002-4002-8002-000000000002")
                        },
                        new
                        {
                            Id = new Guid("c3000111-0111-4111-8111-000000000111"),
                            CodeComplet = "1.1.1",
                            Libelle = "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC",
                            Niveau = 3,
                            ParentId = new Guid("c2000011-0011-4011-8011-000000000011"),
                            SegmentLocal = "1",
                            StructureAuteurId = new Guid("b3000003-0003-4003-8003-000000000003")
                        },
                        new
                        {
                            Id = new Guid("c3000211-0211-4211-8211-000000000211"),
                            CodeComplet = "2.1.1",
                            Libelle = "2.1.1. Actualiser les modules de management",
                            Niveau = 3,
                            ParentId = new Guid("c2000021-0021-4021-8021-000000000021"),
                            SegmentLocal = "1",
                            StructureAuteurId = new Guid("b3000003-0003-4003-8003-000000000003")
                        });
                });

            // EtapeTache rows in TacheEtapes. Each step belongs to exactly one task through
            // TacheId.
            modelBuilder.Entity("LanbeLia.Domain.Models.EtapeTache", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // DateFaite is nullable and EstFaite is a separate bool. Nothing in the model
                    // keeps the two consistent, so a step can be marked done with no date, or the
                    // reverse.
                    b.Property<DateTime?>("DateFaite")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstFaite")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    // Ordre positions a step within its task. There is no unique index on TacheId
                    // and Ordre, so two steps of one task may share a value, and any ordering must
                    // tolerate ties.
                    b.Property<int>("Ordre")
                        .HasColumnType("INTEGER");

                    // Required foreign key. The Cascade rule in the relationship pass deletes a
                    // task's steps together with the task.
                    b.Property<Guid>("TacheId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("TacheId");

                    b.ToTable("TacheEtapes");
                });

            // GradePersonnalise rows in GradesPersonnalises, identified by a Guid and also by a
            // unique Code.
            modelBuilder.Entity("LanbeLia.Domain.Models.GradePersonnalise", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Categorie")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // Code is at most 3 characters and carries the unique index below, so the
                    // database rejects a second grade with the same Code.
                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    // CreeLe is a DateTimeOffset rather than the DateTime used in the other
                    // entities, so its offset is kept along with the instant in the TEXT column.
                    b.Property<DateTimeOffset>("CreeLe")
                        .HasColumnType("TEXT");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("GradesPersonnalises");
                });

            // LigneActivitePlanifiee rows in Activites. Most descriptive fields are required
            // strings with fixed maximum lengths, while the links to the nomenclature and to the
            // owning structure are optional.
            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Activite, CategorieTitre, CodeHierarchique and TacheDetail are stored as
                    // text of their own rather than read through NomenclatureId. They therefore
                    // keep their values even if the linked element changes or is deleted.
                    b.Property<string>("Activite")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    b.Property<string>("CategorieTitre")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("CibleReference")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // There are four separate INTEGER targets, CibleT1 to CibleT4, rather than a
                    // collection. None has a default, so an unset target is written as 0.
                    b.Property<int>("CibleT1")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT2")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT3")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT4")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeHierarchique")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<string>("CommentairesJustificatifs")
                        .IsRequired()
                        .HasMaxLength(2048)
                        .HasColumnType("TEXT");

                    b.Property<string>("IndicateurPerformance")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // One string of up to 64 characters rather than a related table; in the seeded
                    // rows its entries are separated by commas, so reading an entry means
                    // splitting the text.
                    b.Property<string>("MoisPlanifies")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("MoyensVerification")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Optional link to a nomenclature element. With SetNull, deleting that element
                    // keeps the line and clears its NomenclatureId.
                    b.Property<Guid?>("NomenclatureId")
                        .HasColumnType("TEXT");

                    // ResultatAttenduPeriode and ResultatObtenuPeriode are plain ints with no
                    // defaults. The seed starts each line at 1 expected and 0 obtained.
                    b.Property<int>("ResultatAttenduPeriode")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ResultatObtenuPeriode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SourceFonds")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("SourceVerificationObtenue")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Statut is stored as text of at most 32 characters. Both seeded lines use
                    // NonCommence.
                    b.Property<string>("Statut")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // Optional owning structure. Like NomenclatureId it is SetNull on delete, so
                    // removing the structure keeps the line and drops the owner.
                    b.Property<Guid?>("StructureProprietaireId")
                        .HasColumnType("TEXT");

                    // Free text kept alongside the LigneActiviteResponsables join rows. In the
                    // seed it lists the Sigle values of the joined structures; for example, line
                    // a2222222 reads "DIAA, BA" and is joined to those two structures.
                    b.Property<string>("StructureResponsable")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("TacheDetail")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("TEXT");

                    // UniteMesure has the store default Nombre. Because it is marked
                    // ValueGeneratedOnAdd, EF Core leaves it out of the INSERT when the property
                    // is null, so the database stores Nombre instead of rejecting the NOT NULL
                    // column.
                    b.Property<string>("UniteMesure")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("Nombre");

                    b.HasKey("Id");

                    // Indexes on both optional foreign keys, which also serve the SetNull updates
                    // when the referenced row is deleted.
                    b.HasIndex("NomenclatureId");

                    b.HasIndex("StructureProprietaireId");

                    b.ToTable("Activites");

                    // Both lines copy data from a level-3 nomenclature element. In the first,
                    // NomenclatureId points at "1.1.1": CodeHierarchique is that element's
                    // CodeComplet, TacheDetail is its Libelle, Activite is the Libelle of its
                    // parent "1.1", and CategorieTitre is the Libelle of the root "1". Both lines
                    // are owned by b3000003. The first has a target of 1 in each of CibleT1 to
                    // CibleT4; the second has one only in CibleT1.
                    b.HasData(
                        new
                        {
                            Id = new Guid("a1111111-1111-4111-8111-111111111111"),
                            Activite = "1.1. Appliquer rigoureusement le règlement de discipline générale",
                            CategorieTitre = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
                            CibleReference = "01",
                            CibleT1 = 1,
                            CibleT2 = 1,
                            CibleT3 = 1,
                            CibleT4 = 1,
                            CodeHierarchique = "1.1.1",
                            CommentairesJustificatifs = "",
                            IndicateurPerformance = "Nombre de rapports réalisés",
                            MoisPlanifies = "J,F,M,A,M,J,J,A,S,O,N,D",
                            MoyensVerification = "Compte-rendu",
                            NomenclatureId = new Guid("c3000111-0111-4111-8111-000000000111"),
                            ResultatAttenduPeriode = 1,
                            ResultatObtenuPeriode = 0,
                            SourceFonds = "Programmation Budgétaire",
                            SourceVerificationObtenue = "",
                            Statut = "NonCommence",
                            StructureProprietaireId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            StructureResponsable = "DPMAA",
                            TacheDetail = "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC",
                            UniteMesure = "Nombre"
                        },
                        new
                        {
                            Id = new Guid("a2222222-2222-4222-8222-222222222222"),
                            Activite = "2.1. Moderniser les dispositifs pédagogiques",
                            CategorieTitre = "DOMAINE 2 : FORMATION ET ENTRAINEMENT",
                            CibleReference = "01",
                            CibleT1 = 1,
                            CibleT2 = 0,
                            CibleT3 = 0,
                            CibleT4 = 0,
                            CodeHierarchique = "2.1.1",
                            CommentairesJustificatifs = "",
                            IndicateurPerformance = "Nombre de programmes élaborés",
                            MoisPlanifies = "J,F,M,A,M,J,J,A,S,O,N,D",
                            MoyensVerification = "Compte-rendu",
                            NomenclatureId = new Guid("c3000211-0211-4211-8211-000000000211"),
                            ResultatAttenduPeriode = 1,
                            ResultatObtenuPeriode = 0,
                            SourceFonds = "Programmation Budgétaire",
                            SourceVerificationObtenue = "",
                            Statut = "NonCommence",
                            StructureProprietaireId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            StructureResponsable = "DIAA, BA",
                            TacheDetail = "2.1.1. Actualiser les modules de management",
                            UniteMesure = "Nombre"
                        });
                });

            // Join entity linking an activity line to each structure responsible for it. It has no
            // Id of its own.
            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActiviteResponsable", b =>
                {
                    b.Property<Guid>("LigneId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("StructureId")
                        .HasColumnType("TEXT");

                    // The composite key makes each pair unique, so a structure is listed at most
                    // once per line, while a line may have several structures.
                    b.HasKey("LigneId", "StructureId");

                    // The key's index starts with LigneId, so this separate index on StructureId
                    // serves lookups of every line for one structure.
                    b.HasIndex("StructureId");

                    b.ToTable("LigneActiviteResponsables");

                    // Three links: line a1111111 to b4000001 (DPMAA), and line a2222222 to both
                    // b4000002 (DIAA) and b4000004 (BA). Both ids in each link match seeded rows,
                    // so the foreign keys hold.
                    b.HasData(
                        new
                        {
                            LigneId = new Guid("a1111111-1111-4111-8111-111111111111"),
                            StructureId = new Guid("b4000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            LigneId = new Guid("a2222222-2222-4222-8222-222222222222"),
                            StructureId = new Guid("b4000002-0002-4002-8002-000000000002")
                        },
                        new
                        {
                            LigneId = new Guid("a2222222-2222-4222-8222-222222222222"),
                            StructureId = new Guid("b4000004-0004-4004-8004-000000000004")
                        });
                });

            // ParametresLocaux uses an int key rather than a Guid, and the seed holds a single row
            // with Id 1.
            modelBuilder.Entity("LanbeLia.Domain.Models.ParametresLocaux", b =>
                {
                    // ValueGeneratedOnAdd on an int key lets the database assign the next value
                    // when Id is 0. The seeded row sets Id 1 explicitly.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AnneePlanification")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Lieu")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Optional poste, while the StructureActiveId below is required. A settings
                    // row therefore always names a structure but may name no poste, and the
                    // Restrict rules block deleting either referenced row.
                    b.Property<Guid?>("PosteActifId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PrefixeReference")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("StructureActiveId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("PosteActifId");

                    b.HasIndex("StructureActiveId");

                    b.ToTable("ParametresLocaux");

                    // The seeded row ties the seeded poste d1000001 to structure b3000003, which
                    // is also that poste's PerimetreLectureStructureId. The poste's own structure,
                    // b5000001, sits two levels below b3000003, by way of b4000005.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            AnneePlanification = 2026,
                            Lieu = "Brazzaville",
                            PosteActifId = new Guid("d1000001-0001-4001-8001-000000000001"),
                            PrefixeReference = "FAC/EMAA/EM.-",
                            StructureActiveId = new Guid("b3000003-0003-4003-8003-000000000003")
                        });
                });

            // PosteEmploi rows in Postes. Each is tied to one structure through StructureId and
            // optionally to a second structure through PerimetreLectureStructureId.
            modelBuilder.Entity("LanbeLia.Domain.Models.PosteEmploi", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Holds up to 4000 characters. The seeded row separates its entries with
                    // newline characters inside this one string.
                    b.Property<string>("Attributions")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // EstActif and EstChefStructure have no store defaults, so both are written as
                    // given. Nothing in the model limits how many postes of one structure have
                    // EstChefStructure set to true.
                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstChefStructure")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Intitule")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // OrdreAffichage has a store default of 0, the same as the int's CLR default,
                    // so leaving it unset and setting it to 0 store the same value.
                    b.Property<int>("OrdreAffichage")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    // Optional second link to StructureOrganisationnelle, separate from
                    // StructureId. Both links use Restrict on delete.
                    b.Property<Guid?>("PerimetreLectureStructureId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("StructureId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Code is unique across postes, so it identifies a poste apart from its Guid.
                    b.HasIndex("Code")
                        .IsUnique();

                    b.HasIndex("PerimetreLectureStructureId");

                    b.HasIndex("StructureId");

                    b.ToTable("Postes");

                    // One seeded poste, d1000001, attached to structure b5000001, with reading
                    // perimeter b3000003 and OrdreAffichage 1. Among the seeded rows, only the
                    // ParametresLocaux row refers to it.
                    b.HasData(
                        new
                        {
                            Id = new Guid("d1000001-0001-4001-8001-000000000001"),
                            Attributions = "Assurer la cohérence de l'ensemble des planifications de l'Armée de l'Air\nLire la planification de l'EMAA et des unités subordonnées\nSuivre les tâches confiées par le Chef d'État-Major",
                            Code = "EMAA-DOPS-CHEF",
                            EstActif = true,
                            EstChefStructure = true,
                            Intitule = "Chef de la Division Opérations (planificateur)",
                            OrdreAffichage = 1,
                            PerimetreLectureStructureId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            StructureId = new Guid("b5000001-0001-4001-8001-000000000001")
                        });
                });

            // StructureOrganisationnelle rows form a tree through ParentId. Siblings are ordered
            // by OrdreAffichage, and each row is also identified by a unique Sigle.
            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Cote and Rattachement are required strings with the store defaults Gauche
                    // and Subordonne. When the property is null on insert, EF Core omits it and
                    // the database default is stored.
                    b.Property<string>("Cote")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("Gauche");

                    // Bool with store default true. For a ValueGeneratedOnAdd property, EF Core
                    // treats the CLR default false as unset, so inserting a structure with this
                    // set to false stores true. A false value is kept only through a later update
                    // of the column.
                    b.Property<bool>("EmpilementVerticalFeuilles")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    // EstActive has no store default, unlike EmpilementVerticalFeuilles, so false
                    // is written as given.
                    b.Property<bool>("EstActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Stored depth. In the seed it rises by one from parent to child, from the
                    // root MDN at 1 to EMAA-DOPS at 5, but the model does not enforce this.
                    b.Property<int>("Niveau")
                        .HasColumnType("INTEGER");

                    b.Property<int>("OrdreAffichage")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    // Nullable so that a root has no parent. Because of the Restrict rules, a
                    // structure cannot be deleted while it still has children or is referenced by
                    // a poste, a nomenclature author, the settings row or a responsible link.
                    b.Property<Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Rattachement")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("Subordonne");

                    b.Property<string>("Sigle")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<string>("TypeStructure")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    // Sigle is unique. In the seed, the StructureResponsable text on activity
                    // lines is made of these Sigle values.
                    b.HasIndex("Sigle")
                        .IsUnique();

                    b.ToTable("Structures");

                    // Ten seeded structures, all active and sharing the same Cote, Rattachement
                    // and EmpilementVerticalFeuilles value. The chain runs MDN (1), then CEMGA
                    // (2), then EMAA (3), which has five Niveau 4 children ordered 0 to 4 with
                    // EMAA-EM first, then EMAA-DOPS (5) under EMAA-EM. COMZ-N is a second Niveau 3
                    // child of CEMGA, with OrdreAffichage 2.
                    b.HasData(
                        new
                        {
                            Id = new Guid("b1000001-0001-4001-8001-000000000001"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Ministère de la Défense Nationale",
                            Niveau = 1,
                            OrdreAffichage = 1,
                            Rattachement = "Subordonne",
                            Sigle = "MDN",
                            TypeStructure = "Ministere"
                        },
                        new
                        {
                            Id = new Guid("b2000002-0002-4002-8002-000000000002"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Chef d'État-Major Général des Forces Armées Congolaises",
                            Niveau = 2,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b1000001-0001-4001-8001-000000000001"),
                            Rattachement = "Subordonne",
                            Sigle = "CEMGA",
                            TypeStructure = "Cemga"
                        },
                        new
                        {
                            Id = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "État-Major de l'Armée de l'Air",
                            Niveau = 3,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b2000002-0002-4002-8002-000000000002"),
                            Rattachement = "Subordonne",
                            Sigle = "EMAA",
                            TypeStructure = "EtatMajorArmee"
                        },
                        new
                        {
                            Id = new Guid("b3000004-0004-4004-8004-000000000004"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Commandement de Zone Nord (stub)",
                            Niveau = 3,
                            OrdreAffichage = 2,
                            ParentId = new Guid("b2000002-0002-4002-8002-000000000002"),
                            Rattachement = "Subordonne",
                            Sigle = "COMZ-N",
                            TypeStructure = "CommandementZone"
                        },
                        new
                        {
                            Id = new Guid("b4000001-0001-4001-8001-000000000001"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Direction de la Planification et des Moyens de l'Armée de l'Air",
                            Niveau = 4,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Rattachement = "Subordonne",
                            Sigle = "DPMAA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000002-0002-4002-8002-000000000002"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Direction de l'Instruction de l'Armée de l'Air",
                            Niveau = 4,
                            OrdreAffichage = 2,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Rattachement = "Subordonne",
                            Sigle = "DIAA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000003-0003-4003-8003-000000000003"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Direction du Service de Santé de l'Armée de l'Air",
                            Niveau = 4,
                            OrdreAffichage = 3,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Rattachement = "Subordonne",
                            Sigle = "DSMAA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000004-0004-4004-8004-000000000004"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Base Aérienne",
                            Niveau = 4,
                            OrdreAffichage = 4,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Rattachement = "Subordonne",
                            Sigle = "BA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000005-0005-4005-8005-000000000005"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "État-Major de l'Armée de l'Air (organique)",
                            Niveau = 4,
                            OrdreAffichage = 0,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Rattachement = "Subordonne",
                            Sigle = "EMAA-EM",
                            TypeStructure = "EtatMajorOrganique"
                        },
                        new
                        {
                            Id = new Guid("b5000001-0001-4001-8001-000000000001"),
                            Cote = "Gauche",
                            EmpilementVerticalFeuilles = true,
                            EstActive = true,
                            Libelle = "Division Opérations",
                            Niveau = 5,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b4000005-0005-4005-8005-000000000005"),
                            Rattachement = "Subordonne",
                            Sigle = "EMAA-DOPS",
                            TypeStructure = "Division"
                        });
                });

            // TachePersonnelle rows in TachesPersonnelles. Each is owned by one poste, and its
            // steps are kept in TacheEtapes.
            modelBuilder.Entity("LanbeLia.Domain.Models.TachePersonnelle", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Nullable, next to the required DateCreation, so an open task carries no
                    // value here.
                    b.Property<DateTime?>("DateCloture")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("DateCreation")
                        .HasColumnType("TEXT");

                    // DateOnly, so the TEXT column holds a calendar date with no time part, and
                    // null means no due value.
                    b.Property<DateOnly?>("DateEcheance")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("DonneurOrdre")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Required owning poste with Restrict on delete, so a poste that still has
                    // tasks cannot be removed.
                    b.Property<Guid>("PosteProprietaireId")
                        .HasColumnType("TEXT");

                    // Priorite and Statut are text of at most 16 characters, and neither has a
                    // default, so each insert must supply a non-null value.
                    b.Property<string>("Priorite")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    // Required, but with no unique index, so two tasks may carry the same
                    // Reference.
                    b.Property<string>("Reference")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("Statut")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<string>("Titre")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("PosteProprietaireId");

                    b.ToTable("TachesPersonnelles");
                });

            // Second pass, relationships. WithMany() with no name means PosteEmploi exposes no
            // collection of accounts; only CompteUtilisateur navigates to its poste.
            modelBuilder.Entity("LanbeLia.Domain.Models.CompteUtilisateur", b =>
                {
                    // Restrict: deleting a poste that still has accounts is refused rather than
                    // cascaded, and IsRequired keeps PosteEmploiId non-null.
                    b.HasOne("LanbeLia.Domain.Models.PosteEmploi", "PosteEmploi")
                        .WithMany()
                        .HasForeignKey("PosteEmploiId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("PosteEmploi");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    // Self-reference in which Parent and Enfants are the two ends of the tree.
                    // Restrict means children must be moved or deleted before their parent.
                    b.HasOne("LanbeLia.Domain.Models.ElementNomenclature", "Parent")
                        .WithMany("Enfants")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Required link to the authoring structure. Restrict blocks deleting a
                    // structure that still authors elements.
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureAuteur")
                        .WithMany()
                        .HasForeignKey("StructureAuteurId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Parent");

                    b.Navigation("StructureAuteur");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.EtapeTache", b =>
                {
                    // Cascade: deleting a TachePersonnelle deletes its EtapeTache rows. This and
                    // the responsible links below are the only Cascade rules in the model.
                    b.HasOne("LanbeLia.Domain.Models.TachePersonnelle", "Tache")
                        .WithMany("Etapes")
                        .HasForeignKey("TacheId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tache");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    // SetNull on both optional links: removing the element or the structure clears
                    // the line's foreign key instead of blocking the delete or deleting the line.
                    b.HasOne("LanbeLia.Domain.Models.ElementNomenclature", "Nomenclature")
                        .WithMany()
                        .HasForeignKey("NomenclatureId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureProprietaire")
                        .WithMany()
                        .HasForeignKey("StructureProprietaireId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Nomenclature");

                    b.Navigation("StructureProprietaire");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActiviteResponsable", b =>
                {
                    // Deleting an activity line removes its responsible links with it, while the
                    // Restrict rule below refuses to delete a structure that is still listed as
                    // responsible.
                    b.HasOne("LanbeLia.Domain.Models.LigneActivitePlanifiee", "Ligne")
                        .WithMany("Responsables")
                        .HasForeignKey("LigneId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "Structure")
                        .WithMany()
                        .HasForeignKey("StructureId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Ligne");

                    b.Navigation("Structure");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ParametresLocaux", b =>
                {
                    // PosteActif has no IsRequired and so stays optional, whereas StructureActive
                    // is required. Both links block deletion of the referenced row.
                    b.HasOne("LanbeLia.Domain.Models.PosteEmploi", "PosteActif")
                        .WithMany()
                        .HasForeignKey("PosteActifId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureActive")
                        .WithMany()
                        .HasForeignKey("StructureActiveId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("PosteActif");

                    b.Navigation("StructureActive");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.PosteEmploi", b =>
                {
                    // Two relationships to the same principal type, told apart by their navigation
                    // and key names. Both are Restrict, so a structure used as a poste's structure
                    // or as its reading perimeter cannot be deleted.
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "PerimetreLecture")
                        .WithMany()
                        .HasForeignKey("PerimetreLectureStructureId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "Structure")
                        .WithMany()
                        .HasForeignKey("StructureId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("PerimetreLecture");

                    b.Navigation("Structure");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    // Parent and Enfants on structures, in the same shape as the self-reference on
                    // nomenclature elements, with Restrict on delete.
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "Parent")
                        .WithMany("Enfants")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Parent");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.TachePersonnelle", b =>
                {
                    // A poste with tasks cannot be deleted. Its tasks must be removed first, and
                    // their steps are then removed by the cascade.
                    b.HasOne("LanbeLia.Domain.Models.PosteEmploi", "PosteProprietaire")
                        .WithMany()
                        .HasForeignKey("PosteProprietaireId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("PosteProprietaire");
                });

            // Third pass, the collection navigations on principal types. Enfants here is the
            // inverse of Parent, which was configured above for elements.
            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.Navigation("Enfants");
                });

            // Responsables holds a line's join rows and is the inverse of Ligne on
            // LigneActiviteResponsable.
            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    b.Navigation("Responsables");
                });

            // Enfants of a structure, the inverse of its Parent navigation.
            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.Navigation("Enfants");
                });

            // Etapes of a task, the inverse of Tache on EtapeTache. These are the rows the cascade
            // delete removes along with the task.
            modelBuilder.Entity("LanbeLia.Domain.Models.TachePersonnelle", b =>
                {
                    b.Navigation("Etapes");
                });
#pragma warning restore 612, 618
        }
    }
}
