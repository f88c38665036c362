/*
 * Creates and seeds a SQLite planning database. The seeded data forms two trees: organisational
 * structures, and nomenclature codes that each point to the structure that authored them. It also
 * adds a single row of local settings that points at the active structure, and planned activity
 * rows linked to a nomenclature leaf and an owning structure. Up creates the four tables in
 * dependency order, inserts the seed rows level by level so every foreign key already has its
 * target, and adds the indexes last. Down drops the tables in reverse order. The columns and seed
 * values match the target model built in BuildTargetModel of this partial class, so edit both
 * together.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LanbeLia.Infrastructure.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialHierarchyCommandement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Structures is created first because the other three tables hold foreign keys to it.
            // Guids are stored as TEXT and booleans as INTEGER. The maxLength values are model
            // metadata only: the declared type stays TEXT, which SQLite stores without a length
            // limit.
            migrationBuilder.CreateTable(
                name: "Structures",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TypeStructure = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Libelle = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Niveau = table.Column<int>(type: "INTEGER", nullable: false),
                    Sigle = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ParentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    EstActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Structures", x => x.Id);
                    // Structures form a tree through ParentId. A null ParentId marks a root, as
                    // with the seeded ministry row. Restrict refuses to delete a structure that
                    // still has child structures.
                    table.ForeignKey(
                        name: "FK_Structures_Structures_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Nomenclature is a second tree whose nodes each name an authoring structure. In the
            // seeded rows, CodeComplet is the parent's CodeComplet plus "." plus SegmentLocal, and
            // Niveau is the parent's Niveau plus one. For example, parent "1.1" with segment "1"
            // gives "1.1.1" at level 3. Nothing in the schema enforces this pattern.
            migrationBuilder.CreateTable(
                name: "Nomenclature",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CodeComplet = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    SegmentLocal = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    Niveau = table.Column<int>(type: "INTEGER", nullable: false),
                    Libelle = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    ParentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    StructureAuteurId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Nomenclature", x => x.Id);
                    // Restrict on the self-reference means a code with child codes cannot be
                    // deleted until its children are removed or moved.
                    table.ForeignKey(
                        name: "FK_Nomenclature_Nomenclature_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Nomenclature",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // StructureAuteurId is not nullable, so every code needs an existing
                    // structure. Restrict also stops deleting a structure that has authored any
                    // code.
                    table.ForeignKey(
                        name: "FK_Nomenclature_Structures_StructureAuteurId",
                        column: x => x.StructureAuteurId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ParametresLocaux uses an integer key with SQLite AUTOINCREMENT. The seed still
            // writes Id 1 explicitly, so later rows get higher ids.
            migrationBuilder.CreateTable(
                name: "ParametresLocaux",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    StructureActiveId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AnneePlanification = table.Column<int>(type: "INTEGER", nullable: false),
                    Lieu = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    PrefixeReference = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ParametresLocaux", x => x.Id);
                    // Restrict keeps the structure named as active from being deleted while this
                    // settings row refers to it.
                    table.ForeignKey(
                        name: "FK_ParametresLocaux_Structures_StructureActiveId",
                        column: x => x.StructureActiveId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Activites is created last because it references both Nomenclature and Structures.
            // Both foreign keys are nullable, so an activity can exist without either link. Rows
            // inserted without UniteMesure get "Nombre" from the column default.
            migrationBuilder.CreateTable(
                name: "Activites",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    NomenclatureId = table.Column<Guid>(type: "TEXT", nullable: true),
                    StructureProprietaireId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CodeHierarchique = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    CategorieTitre = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Activite = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    TacheDetail = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: false),
                    StructureResponsable = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    IndicateurPerformance = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    UniteMesure = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false, defaultValue: "Nombre"),
                    CibleReference = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    SourceFonds = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    MoyensVerification = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    MoisPlanifies = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    CibleT1 = table.Column<int>(type: "INTEGER", nullable: false),
                    CibleT2 = table.Column<int>(type: "INTEGER", nullable: false),
                    CibleT3 = table.Column<int>(type: "INTEGER", nullable: false),
                    CibleT4 = table.Column<int>(type: "INTEGER", nullable: false),
                    ResultatAttenduPeriode = table.Column<int>(type: "INTEGER", nullable: false),
                    ResultatObtenuPeriode = table.Column<int>(type: "INTEGER", nullable: false),
                    SourceVerificationObtenue = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Statut = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    CommentairesJustificatifs = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Activites", x => x.Id);
                    // SetNull keeps an activity when its code is deleted and only clears
                    // NomenclatureId. The seeded activities also copy the code text into their own
                    // columns, so that text survives the unlink. For example, row a1111111 has
                    // CodeHierarchique "1.1.1" and TacheDetail equal to the level-3 label,
                    // CategorieTitre equal to the level-1 label and Activite equal to the level-2
                    // label.
                    table.ForeignKey(
                        name: "FK_Activites_Nomenclature_NomenclatureId",
                        column: x => x.NomenclatureId,
                        principalTable: "Nomenclature",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting the owning structure clears StructureProprietaireId the same way
                    // instead of removing the activity. StructureResponsable is a separate
                    // free-text field that is left unchanged.
                    table.ForeignKey(
                        name: "FK_Activites_Structures_StructureProprietaireId",
                        column: x => x.StructureProprietaireId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Seeding alternates between Structures and Nomenclature so each row's parent and
            // author already exist when it is inserted. The ministry row comes first because it
            // has no parent and it authors the level-1 codes that follow.
            migrationBuilder.InsertData(
                table: "Structures",
                columns: new[] { "Id", "EstActive", "Libelle", "Niveau", "ParentId", "Sigle", "TypeStructure" },
                values: new object[] { new Guid("b1000001-0001-4001-8001-000000000001"), true, "Ministère de la Défense Nationale", 1, null, "MDN", "Ministere" });

            // The three level-1 codes have a null ParentId and are authored by the level-1
            // ministry structure inserted just above.
            migrationBuilder.InsertData(
                table: "Nomenclature",
                columns: new[] { "Id", "CodeComplet", "Libelle", "Niveau", "ParentId", "SegmentLocal", "StructureAuteurId" },
                values: new object[,]
                {
                    { new Guid("c1000001-0001-4001-8001-000000000001"), "1", "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT", 1, null, "1", new Guid("b1000001-0001-4001-8001-000000000001") },
                    { new Guid("c1000002-0002-4002-8002-000000000002"), "2", "DOMAINE 2 : FORMATION ET ENTRAINEMENT", 1, null, "2", new Guid("b1000001-0001-4001-8001-000000000001") },
                    { new Guid("c1000003-0003-4003-8003-000000000003"), "3", "DOMAINE 3 : LOGISTIQUE ET SOUTIEN", 1, null, "3", new Guid("b1000001-0001-4001-8001-000000000001") }
                });

            // The level-2 structure references the ministry row, so it has to come after that row.
            migrationBuilder.InsertData(
                table: "Structures",
                columns: new[] { "Id", "EstActive", "Libelle", "Niveau", "ParentId", "Sigle", "TypeStructure" },
                values: new object[] { new Guid("b2000002-0002-4002-8002-000000000002"), true, "Chef d'État-Major Général des Forces Armées Congolaises", 2, new Guid("b1000001-0001-4001-8001-000000000001"), "CEMGA", "Cemga" });

            // The level-2 codes point to level-1 codes as parents and to the level-2 structure as
            // author. In this seed, each code's Niveau matches its author's Niveau.
            migrationBuilder.InsertData(
                table: "Nomenclature",
                columns: new[] { "Id", "CodeComplet", "Libelle", "Niveau", "ParentId", "SegmentLocal", "StructureAuteurId" },
                values: new object[,]
                {
                    { new Guid("c2000011-0011-4011-8011-000000000011"), "1.1", "1.1. Appliquer rigoureusement le règlement de discipline générale", 2, new Guid("c1000001-0001-4001-8001-000000000001"), "1", new Guid("b2000002-0002-4002-8002-000000000002") },
                    { new Guid("c2000021-0021-4021-8021-000000000021"), "2.1", "2.1. Moderniser les dispositifs pédagogiques", 2, new Guid("c1000002-0002-4002-8002-000000000002"), "1", new Guid("b2000002-0002-4002-8002-000000000002") }
                });

            // The two level-3 structures share the level-2 parent. Their Sigle values differ,
            // which the unique index created later requires.
            migrationBuilder.InsertData(
                table: "Structures",
                columns: new[] { "Id", "EstActive", "Libelle", "Niveau", "ParentId", "Sigle", "TypeStructure" },
                values: new object[,]
                {
                    { new Guid("b3000003-0003-4003-8003-000000000003"), true, "État-Major de l'Armée de l'Air", 3, new Guid("b2000002-0002-4002-8002-000000000002"), "EMAA", "EtatMajorArmee" },
                    { new Guid("b3000004-0004-4004-8004-000000000004"), true, "Commandement de Zone Nord (stub)", 3, new Guid("b2000002-0002-4002-8002-000000000002"), "COMZ-N", "CommandementZone" }
                });

            // The level-3 codes are authored by the EMAA structure inserted just above. Their
            // parents are the level-2 codes, so these are the leaves that activities attach to.
            migrationBuilder.InsertData(
                table: "Nomenclature",
                columns: new[] { "Id", "CodeComplet", "Libelle", "Niveau", "ParentId", "SegmentLocal", "StructureAuteurId" },
                values: new object[,]
                {
                    { new Guid("c3000111-0111-4111-8111-000000000111"), "1.1.1", "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC", 3, new Guid("c2000011-0011-4011-8011-000000000011"), "1", new Guid("b3000003-0003-4003-8003-000000000003") },
                    { new Guid("c3000211-0211-4211-8211-000000000211"), "2.1.1", "2.1.1. Actualiser les modules de management", 3, new Guid("c2000021-0021-4021-8021-000000000021"), "1", new Guid("b3000003-0003-4003-8003-000000000003") }
                });

            // This single settings row points at the EMAA structure as the active one, with a
            // planning year, a place and a reference prefix.
            migrationBuilder.InsertData(
                table: "ParametresLocaux",
                columns: new[] { "Id", "AnneePlanification", "Lieu", "PrefixeReference", "StructureActiveId" },
                values: new object[] { 1, 2026, "Brazzaville", "FAC/EMAA/EM.-", new Guid("b3000003-0003-4003-8003-000000000003") });

            // The two activities go in last because they reference level-3 codes and the EMAA
            // structure. Their CibleT1 to CibleT4 values are 1,1,1,1 for the first row and 1,0,0,0
            // for the second. Both have ResultatAttenduPeriode 1, ResultatObtenuPeriode 0 and
            // Statut "NonCommence".
            migrationBuilder.InsertData(
                table: "Activites",
                columns: new[] { "Id", "Activite", "CategorieTitre", "CibleReference", "CibleT1", "CibleT2", "CibleT3", "CibleT4", "CodeHierarchique", "CommentairesJustificatifs", "IndicateurPerformance", "MoisPlanifies", "MoyensVerification", "NomenclatureId", "ResultatAttenduPeriode", "ResultatObtenuPeriode", "SourceFonds", "SourceVerificationObtenue", "Statut", "StructureProprietaireId", "StructureResponsable", "TacheDetail", "UniteMesure" },
                values: new object[,]
                {
                    { new Guid("a1111111-1111-4111-8111-111111111111"), "1.1. Appliquer rigoureusement le règlement de discipline générale", "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT", "01", 1, 1, 1, 1, "1.1.1", "", "Nombre de rapports réalisés", "J,F,M,A,M,J,J,A,S,O,N,D", "Compte-rendu", new Guid("c3000111-0111-4111-8111-000000000111"), 1, 0, "Programmation Budgétaire", "", "NonCommence", new Guid("b3000003-0003-4003-8003-000000000003"), "DPMAA", "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC", "Nombre" },
                    { new Guid("a2222222-2222-4222-8222-222222222222"), "2.1. Moderniser les dispositifs pédagogiques", "DOMAINE 2 : FORMATION ET ENTRAINEMENT", "01", 1, 0, 0, 0, "2.1.1", "", "Nombre de programmes élaborés", "J,F,M,A,M,J,J,A,S,O,N,D", "Compte-rendu", new Guid("c3000211-0211-4211-8211-000000000211"), 1, 0, "Programmation Budgétaire", "", "NonCommence", new Guid("b3000003-0003-4003-8003-000000000003"), "DIAA, BA", "2.1.1. Actualiser les modules de management", "Nombre" }
                });

            // The indexes are created after all seed rows are in place. Most of them cover
            // foreign-key columns, so joins and lookups by parent, code or structure stay indexed.
            migrationBuilder.CreateIndex(
                name: "IX_Activites_NomenclatureId",
                table: "Activites",
                column: "NomenclatureId");

            migrationBuilder.CreateIndex(
                name: "IX_Activites_StructureProprietaireId",
                table: "Activites",
                column: "StructureProprietaireId");

            // CodeComplet is unique across the whole tree, not only among siblings. The seeded
            // values "1", "2", "3", "1.1", "2.1", "1.1.1" and "2.1.1" are all distinct, so
            // building this index over existing rows succeeds.
            migrationBuilder.CreateIndex(
                name: "IX_Nomenclature_CodeComplet",
                table: "Nomenclature",
                column: "CodeComplet",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Nomenclature_ParentId",
                table: "Nomenclature",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_Nomenclature_StructureAuteurId",
                table: "Nomenclature",
                column: "StructureAuteurId");

            migrationBuilder.CreateIndex(
                name: "IX_ParametresLocaux_StructureActiveId",
                table: "ParametresLocaux",
                column: "StructureActiveId");

            migrationBuilder.CreateIndex(
                name: "IX_Structures_ParentId",
                table: "Structures",
                column: "ParentId");

            // Sigle is unique across all structures. If a duplicate were added to the seed above,
            // creating this index would fail and the migration would stop here.
            migrationBuilder.CreateIndex(
                name: "IX_Structures_Sigle",
                table: "Structures",
                column: "Sigle",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped children first. Activites references Nomenclature and Structures,
            // so it goes before both, and each table's indexes are dropped with it.
            migrationBuilder.DropTable(
                name: "Activites");

            migrationBuilder.DropTable(
                name: "ParametresLocaux");

            // Nomenclature is dropped before Structures because its StructureAuteurId references
            // Structures.
            migrationBuilder.DropTable(
                name: "Nomenclature");

            // Structures is dropped last, once no other table refers to it.
            migrationBuilder.DropTable(
                name: "Structures");
        }
    }
}
