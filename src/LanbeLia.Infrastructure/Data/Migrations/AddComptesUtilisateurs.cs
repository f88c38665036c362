/*
 * Creates the ComptesUtilisateurs table for user accounts, each tied to one row of Postes, and
 * records the whole entity model as it stands once that table exists. Up builds the table with its
 * primary key and a restricting foreign key to Postes, then adds a unique index on Identifiant and
 * a plain index on PosteEmploiId; Down drops the table again. BuildTargetModel describes every
 * entity with its columns, indexes, seed rows and relationships, so EF Core knows the model state
 * this migration leads to. The seed rows in that description point at one another by fixed Guids,
 * keeping a structure tree, a nomenclature tree, two activity lines, one post and one settings row
 * consistent. Up touches only ComptesUtilisateurs and needs the Postes table to exist already.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace LanbeLia.Infrastructure.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlanificationDbContext))]
    [Migration("20261002184637_AddComptesUtilisateurs")]
    public class AddComptesUtilisateurs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table is created before the two indexes at 53 and 59, because an index can only
            // be built on a table that already exists. Every column except VerrouilleJusqua and
            // DerniereConnexion is NOT NULL and none has a database default, so any insert,
            // including raw SQL run outside EF Core, must supply a value for each, the Guid Id
            // included. Guids and dates are stored as TEXT, booleans and integers as INTEGER.
            migrationBuilder.CreateTable(
                name: "ComptesUtilisateurs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Identifiant = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    NomAffiche = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Grade = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    HashMotDePasse = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    PosteEmploiId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NiveauAdministration = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    Accreditations = table.Column<int>(type: "INTEGER", nullable: false),
                    EstActif = table.Column<bool>(type: "INTEGER", nullable: false),
                    EchecsConsecutifs = table.Column<int>(type: "INTEGER", nullable: false),
                    VerrouilleJusqua = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DoitChangerMotDePasse = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateCreation = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DerniereConnexion = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone is the key. A second account with the same Identifiant is refused
                    // by the unique index at 53, not by this key.
                    table.PrimaryKey("PK_ComptesUtilisateurs", x => x.Id);
                    // Each account must name an existing row of Postes: PosteEmploiId is NOT NULL
                    // and the constraint rejects any value missing from Postes.Id, so Postes has
                    // to exist before Up runs. With Restrict, deleting a post that still has an
                    // account fails instead of removing or orphaning the account; the account has
                    // to be moved to another post or deleted first.
                    table.ForeignKey(
                        name: "FK_ComptesUtilisateurs_Postes_PosteEmploiId",
                        column: x => x.PosteEmploiId,
                        principalTable: "Postes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Two accounts can never share an Identifiant: a second insert, or an update to a
            // value already in use, fails with a constraint violation. Whether values differing
            // only in letter case count as equal depends on the column's collation, which this
            // migration leaves at the database default.
            migrationBuilder.CreateIndex(
                name: "IX_ComptesUtilisateurs_Identifiant",
                table: "ComptesUtilisateurs",
                column: "Identifiant",
                unique: true);

            // Non-unique, since several accounts may share one post. It serves lookups of accounts
            // by post and the reference check made when a post is deleted under the Restrict rule.
            migrationBuilder.CreateIndex(
                name: "IX_ComptesUtilisateurs_PosteEmploiId",
                table: "ComptesUtilisateurs",
                column: "PosteEmploiId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its two indexes and its foreign key, so Down needs
            // no separate steps for them. Every account row is lost, and a later Up starts again
            // from an empty table. Postes is left untouched because the reference only runs from
            // accounts to posts.
            migrationBuilder.DropTable(
                name: "ComptesUtilisateurs");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The annotation only records which EF Core tooling produced this model; it creates
            // nothing in the database.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.9");

            // In each entity block the key comes first and the other scalar properties follow in
            // alphabetical order, which is not the column order; the real column order is the one
            // in Up. This block has to match what Up builds: the same required strings, the same
            // maximum lengths and the same two nullable dates.
            modelBuilder.Entity("LanbeLia.Domain.Models.CompteUtilisateur", b =>
                {
                    // ValueGeneratedOnAdd on a Guid key makes EF Core create a new Guid on the
                    // client when an entity is added with an empty Id. It is not a database
                    // default, which is why Up declares none for the column.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // A plain not-null integer with no default, so an account created through EF
                    // Core without setting it is saved with 0.
                    b.Property<int>("Accreditations")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("DateCreation")
                        .HasColumnType("TEXT");

                    // DerniereConnexion and VerrouilleJusqua are the only nullable properties of
                    // the account, matching nullable: true in Up; an account created with neither
                    // set stores null in both.
                    b.Property<DateTime?>("DerniereConnexion")
                        .HasColumnType("TEXT");

                    b.Property<bool>("DoitChangerMotDePasse")
                        .HasColumnType("INTEGER");

                    // Like the other non-nullable integers and booleans of this entity, an unset
                    // value is saved as the C# default, 0 or false, since no database default
                    // exists.
                    b.Property<int>("EchecsConsecutifs")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER");

                    // IsRequired and HasMaxLength(64) mirror nullable: false and maxLength: 64 in
                    // Up; the two must stay equal so that this recorded model describes the table
                    // Up actually creates.
                    b.Property<string>("Grade")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Holds whatever string the code stores as the password hash, up to 256
                    // characters. Being required, an account cannot be saved without one.
                    b.Property<string>("HashMotDePasse")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Required and at most 128 characters; with the unique index at 136 it is,
                    // besides Id, the one value that tells accounts apart.
                    b.Property<string>("Identifiant")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Kept as text of at most 16 characters rather than as a number, so values are
                    // compared and filtered as strings.
                    b.Property<string>("NiveauAdministration")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<string>("NomAffiche")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Non-nullable, which makes the relationship at 804 required: an account
                    // without a post cannot be represented.
                    b.Property<Guid>("PosteEmploiId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("VerrouilleJusqua")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Matches the unique index created at 53.
                    b.HasIndex("Identifiant")
                        .IsUnique();

                    b.HasIndex("PosteEmploiId");

                    // The null second argument sets no schema name, so the table lives in the
                    // database's default schema; the same holds for every ToTable call below.
                    b.ToTable("ComptesUtilisateurs", (string)null);
                });

            // A self-referencing tree of codes. In the seed, each element's CodeComplet is its
            // parent's CodeComplet, a dot and its own SegmentLocal, and Niveau grows by one per
            // level: 1.1.1 has parent 1.1, whose parent is 1, with Niveau 3, 2 and 1. The schema
            // itself does not enforce this pattern.
            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // With the unique index at 176 two elements can never share a full code, even
                    // under different parents, while SegmentLocal may repeat: every seeded level 2
                    // and level 3 element uses segment 1.
                    b.Property<string>("CodeComplet")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    b.Property<int>("Niveau")
                        .HasColumnType("INTEGER");

                    // Null for top-level elements; the three Niveau 1 seed rows leave it unset.
                    b.Property<Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentLocal")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    // Required link to a row of Structures (see 820). The seed gives level 1
                    // elements the MDN structure, level 2 the CEMGA structure and level 3 the EMAA
                    // structure, all three of them seeded at 635.
                    b.Property<Guid>("StructureAuteurId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CodeComplet")
                        .IsUnique();

                    b.HasIndex("ParentId");

                    b.HasIndex("StructureAuteurId");

                    b.ToTable("Nomenclature", (string)null);

                    // Seed rows use fixed Guids so that other seed rows can point at them. A row
                    // that refers to another must repeat exactly the same Guid, or the foreign key
                    // check fails when the seed data is inserted.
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

            // Steps of a personal task, stored in TacheEtapes. Each step belongs to exactly one
            // task through the required TacheId (cascade at 833); Ordre is a plain integer with no
            // unique index, so the model itself keeps no rule about its values within a task.
            modelBuilder.Entity("LanbeLia.Domain.Models.EtapeTache", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Nullable, so a step with no date recorded stores null; the model keeps it
                    // independent of EstFaite.
                    b.Property<DateTime?>("DateFaite")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstFaite")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    b.Property<int>("Ordre")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("TacheId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("TacheId");

                    b.ToTable("TacheEtapes", (string)null);
                });

            // A planned activity line, stored in the Activites table rather than a table named
            // after the entity. Almost all of its strings are required, so the seed fills every
            // text column, and code saving a line must do the same or the NOT NULL rule rejects
            // the row.
            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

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

                    // Four separate integer columns instead of a collection. The first seeded line
                    // sets all four to 1, the second sets only CibleT1.
                    b.Property<int>("CibleT1")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT2")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT3")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT4")
                        .HasColumnType("INTEGER");

                    // In the seed this equals the CodeComplet of the element that NomenclatureId
                    // points at (1.1.1 and 2.1.1), but it is a copied string: changing that
                    // element does not change it.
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

                    // Stored as one comma-separated string. The seed value of twelve one-letter
                    // entries and eleven commas takes 23 characters, well under the 64-character
                    // limit.
                    b.Property<string>("MoisPlanifies")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("MoyensVerification")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Nullable so that the SetNull rule at 844 can clear it when the element is
                    // deleted.
                    b.Property<Guid?>("NomenclatureId")
                        .HasColumnType("TEXT");

                    // The seed sets the expected result to 1 and the obtained result to 0 for both
                    // lines.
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

                    // Stored as text of at most 32 characters; both seeded lines hold NonCommence.
                    b.Property<string>("Statut")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // Nullable so that the SetNull rule at 849 can clear it when the structure is
                    // deleted.
                    b.Property<Guid?>("StructureProprietaireId")
                        .HasColumnType("TEXT");

                    // Free text listing structure sigles, kept apart from the rows of
                    // LigneActiviteResponsables. In the seed they agree: the second line reads
                    // DIAA, BA and its two responsible rows point at the DIAA and BA structures;
                    // the first reads DPMAA and points at DPMAA. Nothing in the schema keeps them
                    // in step.
                    b.Property<string>("StructureResponsable")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("TacheDetail")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("TEXT");

                    // The database supplies Nombre when an insert leaves the column out. EF Core
                    // leaves it out only while the property holds its CLR default, null for a
                    // string; any other value, an empty string included, is written as given.
                    b.Property<string>("UniteMesure")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("Nombre");

                    b.HasKey("Id");

                    // One index per optional foreign key, used by lookups and by the SetNull
                    // updates when the referenced row is deleted.
                    b.HasIndex("NomenclatureId");

                    b.HasIndex("StructureProprietaireId");

                    b.ToTable("Activites", (string)null);

                    // Both lines are owned by the EMAA structure and each points at a level 3
                    // nomenclature element. Their text repeats that tree: TacheDetail is the
                    // element's own Libelle, Activite the Libelle of its parent and CategorieTitre
                    // that of its grandparent, so line one copies 1.1.1, 1.1 and DOMAINE 1.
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

            // Join entity between activity lines and structures with no Id of its own. The pair
            // (LigneId, StructureId) is the key, so a structure can be linked to a given line only
            // once, while one line may have several structures, as the second seeded line does.
            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActiviteResponsable", b =>
                {
                    b.Property<Guid>("LigneId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("StructureId")
                        .HasColumnType("TEXT");

                    // Key order matters: LigneId comes first, so the key's own index already
                    // serves lookups by line.
                    b.HasKey("LigneId", "StructureId");

                    // Only StructureId needs its own index, since it is the second column of the
                    // composite key and cannot use that key's index alone.
                    b.HasIndex("StructureId");

                    b.ToTable("LigneActiviteResponsables", (string)null);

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

            // A settings table with an integer key; the seed creates row 1, pointing at the seeded
            // post and at the EMAA structure. PosteActifId is optional while StructureActiveId is
            // required, and both use Restrict (880 and 885), so neither referenced row can be
            // deleted while this row names it.
            modelBuilder.Entity("LanbeLia.Domain.Models.ParametresLocaux", b =>
                {
                    // An integer key generated on add: rows added later with Id 0 receive a value
                    // from the database, while the seed writes 1 explicitly.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AnneePlanification")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Lieu")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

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

                    b.ToTable("ParametresLocaux", (string)null);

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

            // A post belongs to one structure through the required StructureId and may name a
            // second one in PerimetreLectureStructureId. The seeded post sits in EMAA-DOPS at
            // Niveau 5 and names EMAA at Niveau 3, two steps up its parent chain through EMAA-EM.
            modelBuilder.Entity("LanbeLia.Domain.Models.PosteEmploi", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Up to 4000 characters of text; the seed separates its three entries with
                    // newline characters.
                    b.Property<string>("Attributions")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    // Required and unique through the index at 567, so no two posts share a Code.
                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstChefStructure")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Intitule")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // The database default 0 equals the CLR default, so an unset OrdreAffichage
                    // ends up 0 whether EF Core sends the value or leaves it to the database.
                    b.Property<int>("OrdreAffichage")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<Guid?>("PerimetreLectureStructureId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("StructureId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    // PosteEmploi has two foreign keys to Structures, each with its own index;
                    // this one covers the optional second structure.
                    b.HasIndex("PerimetreLectureStructureId");

                    b.HasIndex("StructureId");

                    b.ToTable("Postes", (string)null);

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

            // The organisation tree, stored in Structures. Each row names its parent through
            // ParentId and only the MDN root has none.
            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // In the seed each structure's Niveau is its parent's plus one: MDN 1, CEMGA
                    // 2, EMAA 3, EMAA-EM 4, EMAA-DOPS 5. The schema stores the number as given and
                    // checks no such rule.
                    b.Property<int>("Niveau")
                        .HasColumnType("INTEGER");

                    // Same default pattern as the post's OrdreAffichage. Among EMAA's children the
                    // seed numbers EMAA-EM 0 and the four directions 1 to 4, while COMZ-N has 2
                    // among CEMGA's children.
                    b.Property<int>("OrdreAffichage")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    // Required and unique through the index at 630; every seeded sigle differs,
                    // and a new structure reusing one is refused.
                    b.Property<string>("Sigle")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // Kept as text of at most 32 characters, compared as a string.
                    b.Property<string>("TypeStructure")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    b.HasIndex("Sigle")
                        .IsUnique();

                    b.ToTable("Structures", (string)null);

                    // Parents are given before children and every ParentId names a row in this
                    // same list, so the tree is complete with no dangling reference.
                    b.HasData(
                        new
                        {
                            Id = new Guid("b1000001-0001-4001-8001-000000000001"),
                            EstActive = true,
                            Libelle = "Ministère de la Défense Nationale",
                            Niveau = 1,
                            OrdreAffichage = 1,
                            Sigle = "MDN",
                            TypeStructure = "Ministere"
                        },
                        new
                        {
                            Id = new Guid("b2000002-0002-4002-8002-000000000002"),
                            EstActive = true,
                            Libelle = "Chef d'État-Major Général des Forces Armées Congolaises",
                            Niveau = 2,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b1000001-0001-4001-8001-000000000001"),
                            Sigle = "CEMGA",
                            TypeStructure = "Cemga"
                        },
                        new
                        {
                            Id = new Guid("b3000003-0003-4003-8003-000000000003"),
                            EstActive = true,
                            Libelle = "État-Major de l'Armée de l'Air",
                            Niveau = 3,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b2000002-0002-4002-8002-000000000002"),
                            Sigle = "EMAA",
                            TypeStructure = "EtatMajorArmee"
                        },
                        new
                        {
                            Id = new Guid("b3000004-0004-4004-8004-000000000004"),
                            EstActive = true,
                            Libelle = "Commandement de Zone Nord (stub)",
                            Niveau = 3,
                            OrdreAffichage = 2,
                            ParentId = new Guid("b2000002-0002-4002-8002-000000000002"),
                            Sigle = "COMZ-N",
                            TypeStructure = "CommandementZone"
                        },
                        new
                        {
                            Id = new Guid("b4000001-0001-4001-8001-000000000001"),
                            EstActive = true,
                            Libelle = "Direction de la Planification et des Moyens de l'Armée de l'Air",
                            Niveau = 4,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Sigle = "DPMAA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000002-0002-4002-8002-000000000002"),
                            EstActive = true,
                            Libelle = "Direction de l'Instruction de l'Armée de l'Air",
                            Niveau = 4,
                            OrdreAffichage = 2,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Sigle = "DIAA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000003-0003-4003-8003-000000000003"),
                            EstActive = true,
                            Libelle = "Direction du Service de Santé de l'Armée de l'Air",
                            Niveau = 4,
                            OrdreAffichage = 3,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Sigle = "DSMAA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000004-0004-4004-8004-000000000004"),
                            EstActive = true,
                            Libelle = "Base Aérienne",
                            Niveau = 4,
                            OrdreAffichage = 4,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Sigle = "BA",
                            TypeStructure = "ServiceOperatif"
                        },
                        new
                        {
                            Id = new Guid("b4000005-0005-4005-8005-000000000005"),
                            EstActive = true,
                            Libelle = "État-Major de l'Armée de l'Air (organique)",
                            Niveau = 4,
                            OrdreAffichage = 0,
                            ParentId = new Guid("b3000003-0003-4003-8003-000000000003"),
                            Sigle = "EMAA-EM",
                            TypeStructure = "EtatMajorOrganique"
                        },
                        new
                        {
                            Id = new Guid("b5000001-0001-4001-8001-000000000001"),
                            EstActive = true,
                            Libelle = "Division Opérations",
                            Niveau = 5,
                            OrdreAffichage = 1,
                            ParentId = new Guid("b4000005-0005-4005-8005-000000000005"),
                            Sigle = "EMAA-DOPS",
                            TypeStructure = "Division"
                        });
                });

            // A personal task owned by one post through the required PosteProprietaireId (Restrict
            // at 926); its steps hang off it through the Etapes collection (cascade at 833).
            modelBuilder.Entity("LanbeLia.Domain.Models.TachePersonnelle", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DateCloture")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("DateCreation")
                        .HasColumnType("TEXT");

                    // A date without time, stored as TEXT and nullable, so a task may have no due
                    // date.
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

                    b.Property<Guid>("PosteProprietaireId")
                        .HasColumnType("TEXT");

                    // Priorite and Statut are both text of at most 16 characters.
                    b.Property<string>("Priorite")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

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

                    b.ToTable("TachesPersonnelles", (string)null);
                });

            // From here on the blocks add relationships to entities already described. Blocks with
            // the same entity name configure the same entity, so splitting properties and
            // relationships does not create a second one.
            modelBuilder.Entity("LanbeLia.Domain.Models.CompteUtilisateur", b =>
                {
                    // WithMany() without a name means a post has no collection of its accounts;
                    // the navigation only runs from account to post.
                    b.HasOne("LanbeLia.Domain.Models.PosteEmploi", "PosteEmploi")
                        .WithMany()
                        .HasForeignKey("PosteEmploiId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("PosteEmploi");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    // Self-reference: an element's children form its Enfants collection. Restrict
                    // means an element that still has children cannot be deleted, so a branch has
                    // to be removed from the bottom up.
                    b.HasOne("LanbeLia.Domain.Models.ElementNomenclature", "Parent")
                        .WithMany("Enfants")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Required author structure; with Restrict a structure that authored an
                    // element cannot be deleted.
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
                    // Cascade: deleting a task also deletes all of its steps, and a step can never
                    // exist without its task.
                    b.HasOne("LanbeLia.Domain.Models.TachePersonnelle", "Tache")
                        .WithMany("Etapes")
                        .HasForeignKey("TacheId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tache");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    // SetNull: deleting a nomenclature element keeps the activity line and clears
                    // its NomenclatureId; copied text such as CodeHierarchique stays as it was.
                    b.HasOne("LanbeLia.Domain.Models.ElementNomenclature", "Nomenclature")
                        .WithMany()
                        .HasForeignKey("NomenclatureId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Same rule for the owning structure: the line survives with a null
                    // StructureProprietaireId.
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureProprietaire")
                        .WithMany()
                        .HasForeignKey("StructureProprietaireId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Nomenclature");

                    b.Navigation("StructureProprietaire");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActiviteResponsable", b =>
                {
                    // Cascade from the line: deleting an activity line removes its responsible
                    // rows with it.
                    b.HasOne("LanbeLia.Domain.Models.LigneActivitePlanifiee", "Ligne")
                        .WithMany("Responsables")
                        .HasForeignKey("LigneId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Restrict toward the structure: a structure still named as responsible for
                    // any line cannot be deleted until those rows are gone.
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
                    // Optional link to a post; Restrict blocks deleting the post the settings row
                    // names.
                    b.HasOne("LanbeLia.Domain.Models.PosteEmploi", "PosteActif")
                        .WithMany()
                        .HasForeignKey("PosteActifId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Required link; the settings row must always name an existing structure.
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
                    // Optional second structure of a post; Restrict stops a structure being
                    // deleted while any post uses it this way.
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "PerimetreLecture")
                        .WithMany()
                        .HasForeignKey("PerimetreLectureStructureId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Required home structure of a post, also under Restrict.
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
                    // The structure tree keeps Restrict on its parent link, so a structure with
                    // children cannot be deleted before them.
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "Parent")
                        .WithMany("Enfants")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Parent");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.TachePersonnelle", b =>
                {
                    // Restrict: a post that still owns tasks cannot be deleted.
                    b.HasOne("LanbeLia.Domain.Models.PosteEmploi", "PosteProprietaire")
                        .WithMany()
                        .HasForeignKey("PosteProprietaireId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("PosteProprietaire");
                });

            // These last blocks name only the collection side of relationships set up above, each
            // the inverse of a WithMany that named it: Enfants here and for structures,
            // Responsables for activity lines, Etapes for tasks.
            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.Navigation("Enfants");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    b.Navigation("Responsables");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.Navigation("Enfants");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.TachePersonnelle", b =>
                {
                    b.Navigation("Etapes");
                });
#pragma warning restore 612, 618
        }
    }
}
