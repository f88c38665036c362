using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LanbeLia.Infrastructure.Messagerie.Migrations
{
    /// <inheritdoc />
    public partial class InitialMessagerie : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite stores the DateTime columns as TEXT, so date comparisons in queries work on
            // the stored text rather than on a native date type.
            migrationBuilder.CreateTable(
                name: "ClesEpinglees",
                columns: table => new
                {
                    CompteId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    UtilisateurId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    InterlocuteurId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    EmpreinteCle = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Lecteur = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    IntituleMessagerie = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    PremierVu = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DernierVu = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Metadonnees = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key includes EmpreinteCle, so one user can hold several trusted
                    // fingerprints for the same contact; the same fingerprint pinned twice for a
                    // given account, user and contact is rejected as a duplicate.
                    table.PrimaryKey("PK_ClesEpinglees", x => new { x.CompteId, x.UtilisateurId, x.InterlocuteurId, x.EmpreinteCle });
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every pinned fingerprint along with it.
            migrationBuilder.DropTable(
                name: "ClesEpinglees");
        }
    }
}
