/*
 * Adds job posts (Postes), personal tasks owned by a post, and ordered steps per task, plus a
 * nullable active-post reference on the local settings row. Up creates the tables in foreign key
 * order, seeds an organic staff structure, a division under it and one chief post, and points
 * settings row 1 at that post. It then builds the indexes and adds the settings foreign key last.
 * Down undoes these steps in reverse, so no remaining row or key refers to something already
 * removed.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LanbeLia.Infrastructure.Data.Migrations
{
    /// <summary>
    /// Ajoute les postes d'emploi, les taches personnelles hebergees sur postes et leurs etapes,
    /// ainsi que le poste actif dans <see cref="LanbeLia.Domain.Models.ParametresLocaux"/>.
    /// </summary>
    public partial class AddPostesEmploiEtTachesPersonnelles : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing settings rows stay valid while no post exists yet; the seeded
            // row gets its value later through UpdateData.
            migrationBuilder.AddColumn<Guid>(
                name: "PosteActifId",
                table: "ParametresLocaux",
                type: "TEXT",
                nullable: true);

            // Both structure links use Restrict, so a structure cannot be deleted while a post
            // points to it, either as its home or as its read scope. Only the read scope link is
            // optional.
            migrationBuilder.CreateTable(
                name: "Postes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Intitule = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    StructureId = table.Column<Guid>(type: "TEXT", nullable: false),
                    PerimetreLectureStructureId = table.Column<Guid>(type: "TEXT", nullable: true),
                    EstChefStructure = table.Column<bool>(type: "INTEGER", nullable: false),
                    Attributions = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: false),
                    EstActif = table.Column<bool>(type: "INTEGER", nullable: false),
                    OrdreAffichage = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 0)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Postes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Postes_Structures_PerimetreLectureStructureId",
                        column: x => x.PerimetreLectureStructureId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Postes_Structures_StructureId",
                        column: x => x.StructureId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each task belongs to exactly one post, and Restrict blocks deleting a post that
            // still owns tasks. Priorite and Statut are text capped at 16 characters. DateEcheance
            // holds a date only, while DateCreation and DateCloture hold full timestamps.
            migrationBuilder.CreateTable(
                name: "TachesPersonnelles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PosteProprietaireId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Titre = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: false),
                    DonneurOrdre = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Reference = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Priorite = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    Statut = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    DateCreation = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DateEcheance = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    DateCloture = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TachesPersonnelles", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TachesPersonnelles_Postes_PosteProprietaireId",
                        column: x => x.PosteProprietaireId,
                        principalTable: "Postes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "TacheEtapes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TacheId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Libelle = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    EstFaite = table.Column<bool>(type: "INTEGER", nullable: false),
                    Ordre = table.Column<int>(type: "INTEGER", nullable: false),
                    DateFaite = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TacheEtapes", x => x.Id);
                    // Cascade, unlike the Restrict links above, so deleting a task also removes
                    // its steps. Ordre is a plain integer, and nothing here makes it unique within
                    // a task.
                    table.ForeignKey(
                        name: "FK_TacheEtapes_TachesPersonnelles_TacheId",
                        column: x => x.TacheId,
                        principalTable: "TachesPersonnelles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Runs before the post row it names is inserted. This works only because the
            // PosteActifId foreign key is added at the end of Up. Moving that AddForeignKey above
            // this step would make the update refer to a missing row.
            migrationBuilder.UpdateData(
                table: "ParametresLocaux",
                keyColumn: "Id",
                keyValue: 1,
                column: "PosteActifId",
                value: new Guid("d1000001-0001-4001-8001-000000000001"));

            // Inserted before the division because the division's ParentId points to this row.
            // OrdreAffichage is left out, so the column default of 0 applies, which matches the
            // target model's seed value.
            migrationBuilder.InsertData(
                table: "Structures",
                columns: new[] { "Id", "EstActive", "Libelle", "Niveau", "ParentId", "Sigle", "TypeStructure" },
                values: new object[] { new Guid("b4000005-0005-4005-8005-000000000005"), true, "État-Major de l'Armée de l'Air (organique)", 4, new Guid("b3000003-0003-4003-8003-000000000003"), "EMAA-EM", "EtatMajorOrganique" });

            // A level 5 division under the level 4 organic staff structure. Its Sigle must differ
            // from all existing ones because of the unique index on Sigle.
            migrationBuilder.InsertData(
                table: "Structures",
                columns: new[] { "Id", "EstActive", "Libelle", "Niveau", "OrdreAffichage", "ParentId", "Sigle", "TypeStructure" },
                values: new object[] { new Guid("b5000001-0001-4001-8001-000000000001"), true, "Division Opérations", 5, 1, new Guid("b4000005-0005-4005-8005-000000000005"), "EMAA-DOPS", "Division" });

            // Both referenced structures must already exist. StructureId is the division inserted
            // just above, and the read scope is the level 3 air staff structure, which this
            // migration does not insert. Attributions holds one duty per line, separated by \n.
            migrationBuilder.InsertData(
                table: "Postes",
                columns: new[] { "Id", "Attributions", "Code", "EstActif", "EstChefStructure", "Intitule", "OrdreAffichage", "PerimetreLectureStructureId", "StructureId" },
                values: new object[] { new Guid("d1000001-0001-4001-8001-000000000001"), "Assurer la cohérence de l'ensemble des planifications de l'Armée de l'Air\nLire la planification de l'EMAA et des unités subordonnées\nSuivre les tâches confiées par le Chef d'État-Major", "EMAA-DOPS-CHEF", true, true, "Chef de la Division Opérations (planificateur)", 1, new Guid("b3000003-0003-4003-8003-000000000003"), new Guid("b5000001-0001-4001-8001-000000000001") });

            migrationBuilder.CreateIndex(
                name: "IX_ParametresLocaux_PosteActifId",
                table: "ParametresLocaux",
                column: "PosteActifId");

            // Unique, so the database rejects a second post with the same Code.
            migrationBuilder.CreateIndex(
                name: "IX_Postes_Code",
                table: "Postes",
                column: "Code",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Postes_PerimetreLectureStructureId",
                table: "Postes",
                column: "PerimetreLectureStructureId");

            migrationBuilder.CreateIndex(
                name: "IX_Postes_StructureId",
                table: "Postes",
                column: "StructureId");

            migrationBuilder.CreateIndex(
                name: "IX_TacheEtapes_TacheId",
                table: "TacheEtapes",
                column: "TacheId");

            // Supports lookups of a post's tasks and the Restrict check when a post is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_TachesPersonnelles_PosteProprietaireId",
                table: "TachesPersonnelles",
                column: "PosteProprietaireId");

            // Added last, after the seeded post exists, so the value written by UpdateData already
            // satisfies it. Restrict keeps the active post from being deleted while the settings
            // row references it.
            migrationBuilder.AddForeignKey(
                name: "FK_ParametresLocaux_Postes_PosteActifId",
                table: "ParametresLocaux",
                column: "PosteActifId",
                principalTable: "Postes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first so that removing Postes does not leave a foreign key pointing at a
            // dropped table.
            migrationBuilder.DropForeignKey(
                name: "FK_ParametresLocaux_Postes_PosteActifId",
                table: "ParametresLocaux");

            // Tables are dropped child first: steps, then tasks, then posts. This is the reverse
            // of their foreign key chain, since each table references the next.
            migrationBuilder.DropTable(
                name: "TacheEtapes");

            migrationBuilder.DropTable(
                name: "TachesPersonnelles");

            migrationBuilder.DropTable(
                name: "Postes");

            migrationBuilder.DropIndex(
                name: "IX_ParametresLocaux_PosteActifId",
                table: "ParametresLocaux");

            // The division is deleted before its parent because the Structures parent link is
            // Restrict. Deleting in the other order would fail while the division still references
            // the organic staff row.
            migrationBuilder.DeleteData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b5000001-0001-4001-8001-000000000001"));

            migrationBuilder.DeleteData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b4000005-0005-4005-8005-000000000005"));

            // Last step, after its index was dropped above. The active post value stored here is
            // discarded with the column.
            migrationBuilder.DropColumn(
                name: "PosteActifId",
                table: "ParametresLocaux");
        }
    }
}
