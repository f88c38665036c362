/*
 * Adds three layout columns to the Structures table and a table of custom grades with a unique
 * code; Down drops the new table first and then the three columns, undoing Up.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LanbeLia.Infrastructure.Data.Migrations
{
    /// <inheritdoc />
    public partial class AjoutCoteRattachementGradesPersonnalises : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows take "Gauche", the same default side the model gives a new structure.
            migrationBuilder.AddColumn<string>(
                name: "Cote",
                table: "Structures",
                type: "TEXT",
                maxLength: 16,
                nullable: false,
                defaultValue: "Gauche");

            // True by default, as in the model, so existing structures keep stacking their leaf
            // children vertically.
            migrationBuilder.AddColumn<bool>(
                name: "EmpilementVerticalFeuilles",
                table: "Structures",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);

            // "Subordonne" leaves every existing structure under its parent rather than in a side
            // band.
            migrationBuilder.AddColumn<string>(
                name: "Rattachement",
                table: "Structures",
                type: "TEXT",
                maxLength: 16,
                nullable: false,
                defaultValue: "Subordonne");

            // Code holds at most three characters, the same length as the codes of GradeMilitaire.
            migrationBuilder.CreateTable(
                name: "GradesPersonnalises",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false),
                    Libelle = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Categorie = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    CreeLe = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradesPersonnalises", x => x.Id);
                });

            // Unique, so a second grade with the same code is refused by the database itself.
            migrationBuilder.CreateIndex(
                name: "IX_GradesPersonnalises_Code",
                table: "GradesPersonnalises",
                column: "Code",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "GradesPersonnalises");

            migrationBuilder.DropColumn(
                name: "Cote",
                table: "Structures");

            migrationBuilder.DropColumn(
                name: "EmpilementVerticalFeuilles",
                table: "Structures");

            migrationBuilder.DropColumn(
                name: "Rattachement",
                table: "Structures");
        }
    }
}
