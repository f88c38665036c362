/*
 * Up adds a display-order column to Structures, creates a join table that links planned activity
 * lines to the structures responsible for them, and seeds four level-4 structures plus three
 * links. The steps follow a fixed order: the column exists before any row sets it, and the
 * structures exist before the links that point to them. Down undoes this in reverse: it drops the
 * join table first, then deletes the four structures, then drops the column.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LanbeLia.Infrastructure.Data.Migrations
{
    /// <inheritdoc />
    public partial class AddServicesOperatifsAndResponsables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite fills every existing Structures row with 0 here, because the column is
            // non-nullable and needs a value for rows already present.
            migrationBuilder.AddColumn<int>(
                name: "OrdreAffichage",
                table: "Structures",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateTable(
                name: "LigneActiviteResponsables",
                columns: table => new
                {
                    LigneId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StructureId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows a given line–structure pair at most once. One line
                    // can still have several structures, as line a2222222 does below with two, and
                    // inserting the same pair twice fails.
                    table.PrimaryKey("PK_LigneActiviteResponsables", x => new { x.LigneId, x.StructureId });
                    // Cascade removes a line's responsible links when its Activites row is
                    // deleted.
                    table.ForeignKey(
                        name: "FK_LigneActiviteResponsables_Activites_LigneId",
                        column: x => x.LigneId,
                        principalTable: "Activites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict blocks deleting a structure while any link still references it.
                    table.ForeignKey(
                        name: "FK_LigneActiviteResponsables_Structures_StructureId",
                        column: x => x.StructureId,
                        principalTable: "Structures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // These four updates replace the 0 given to existing rows with the values the model
            // seeds. Siblings under one parent get 1, 2, and so on, so the two level-3 structures
            // end up as 1 and 2.
            migrationBuilder.UpdateData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b1000001-0001-4001-8001-000000000001"),
                column: "OrdreAffichage",
                value: 1);

            migrationBuilder.UpdateData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b2000002-0002-4002-8002-000000000002"),
                column: "OrdreAffichage",
                value: 1);

            migrationBuilder.UpdateData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b3000003-0003-4003-8003-000000000003"),
                column: "OrdreAffichage",
                value: 1);

            migrationBuilder.UpdateData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b3000004-0004-4004-8004-000000000004"),
                column: "OrdreAffichage",
                value: 2);

            // All four rows have b3000003 as their parent and display orders 1 to 4. The insert
            // fails if any of these Sigle values already exists, because Sigle has a unique index.
            migrationBuilder.InsertData(
                table: "Structures",
                columns: new[] { "Id", "EstActive", "Libelle", "Niveau", "OrdreAffichage", "ParentId", "Sigle", "TypeStructure" },
                values: new object[,]
                {
                    { new Guid("b4000001-0001-4001-8001-000000000001"), true, "Direction de la Planification et des Moyens de l'Armée de l'Air", 4, 1, new Guid("b3000003-0003-4003-8003-000000000003"), "DPMAA", "ServiceOperatif" },
                    { new Guid("b4000002-0002-4002-8002-000000000002"), true, "Direction de l'Instruction de l'Armée de l'Air", 4, 2, new Guid("b3000003-0003-4003-8003-000000000003"), "DIAA", "ServiceOperatif" },
                    { new Guid("b4000003-0003-4003-8003-000000000003"), true, "Direction du Service de Santé de l'Armée de l'Air", 4, 3, new Guid("b3000003-0003-4003-8003-000000000003"), "DSMAA", "ServiceOperatif" },
                    { new Guid("b4000004-0004-4004-8004-000000000004"), true, "Base Aérienne", 4, 4, new Guid("b3000003-0003-4003-8003-000000000003"), "BA", "ServiceOperatif" }
                });

            // This runs after the structure insert so that each StructureId already exists. The
            // LigneId values a1111111 and a2222222 are not inserted here, so they must already be
            // present in Activites.
            migrationBuilder.InsertData(
                table: "LigneActiviteResponsables",
                columns: new[] { "LigneId", "StructureId" },
                values: new object[,]
                {
                    { new Guid("a1111111-1111-4111-8111-111111111111"), new Guid("b4000001-0001-4001-8001-000000000001") },
                    { new Guid("a2222222-2222-4222-8222-222222222222"), new Guid("b4000002-0002-4002-8002-000000000002") },
                    { new Guid("a2222222-2222-4222-8222-222222222222"), new Guid("b4000004-0004-4004-8004-000000000004") }
                });

            // LigneId leads the primary key, so lookups by StructureId alone need this separate
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_LigneActiviteResponsables_StructureId",
                table: "LigneActiviteResponsables",
                column: "StructureId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The join table is dropped first because its Restrict foreign key would otherwise
            // block the structure deletes that follow.
            migrationBuilder.DropTable(
                name: "LigneActiviteResponsables");

            migrationBuilder.DeleteData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b4000001-0001-4001-8001-000000000001"));

            migrationBuilder.DeleteData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b4000002-0002-4002-8002-000000000002"));

            migrationBuilder.DeleteData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b4000003-0003-4003-8003-000000000003"));

            migrationBuilder.DeleteData(
                table: "Structures",
                keyColumn: "Id",
                keyValue: new Guid("b4000004-0004-4004-8004-000000000004"));

            // The column is dropped last. The order values set by Up on the older rows go away
            // with it, so no reverse update is needed.
            migrationBuilder.DropColumn(
                name: "OrdreAffichage",
                table: "Structures");
        }
    }
}
