/*
 * Adds a required integer column named VersionOrganigramme to the EtatsReleve table when the
 * migration is applied, and removes it again when the migration is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using LanbeLia.Infrastructure.Messagerie;

#nullable disable

namespace LanbeLia.Infrastructure.Messagerie.Migrations
{
    /// <inheritdoc />
    public partial class VersionOrganigramme : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows are filled with 0, because a column that cannot be null needs a
            // default before it can be added to a table that already holds rows.
            migrationBuilder.AddColumn<long>(
                name: "VersionOrganigramme",
                table: "EtatsReleve",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0L);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every value that was stored in this column.
            migrationBuilder.DropColumn(
                name: "VersionOrganigramme",
                table: "EtatsReleve");
        }
    }
}
