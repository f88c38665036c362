/*
 * Defines the first schema of the local messaging store as an Entity Framework Core migration. Up
 * creates seven tables with their keys, two cascading foreign keys and six indexes, Down drops the
 * same seven tables, and BuildTargetModel describes the entity model those tables match. Messages
 * is the hub: MessageDestinataires and MessagePiecesJointes both point at Messages.Id, so Up
 * creates Messages before them and Down drops them before Messages. Annuaire, ClesEpinglees,
 * EtatsReleve and Trousseaux have no foreign keys, either between themselves or to Messages. Guid,
 * DateTime, DateTimeOffset and DateOnly values go into TEXT columns, and bool, int and long values
 * go into INTEGER columns; the table definitions in Up and the entity definitions in
 * BuildTargetModel describe the same shape, so editing one without the other leaves them out of
 * step.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LanbeLia.Infrastructure.Messagerie.Migrations
{
    /// <summary>
    /// Création du schéma initial de la messagerie : messages, pièces jointes, destinataires,
    /// clés épinglées, trousseaux, annuaire, états de relève.
    /// </summary>
    public partial class InitialMessagerie : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Annuaire is keyed by UtilisateurId, a string of at most 128 characters, rather than
            // by a Guid. CompteId is nullable here, so an entry can exist without being linked to
            // an account. Both SPKI blobs are also nullable, so an entry may carry no public key
            // at all. MajLe is required on every row.
            migrationBuilder.CreateTable(
                name: "Annuaire",
                columns: table => new
                {
                    UtilisateurId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    CompteId = table.Column<Guid>(type: "TEXT", nullable: true),
                    NomAffiche = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Grade = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    PosteId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EstActif = table.Column<bool>(type: "INTEGER", nullable: false),
                    ChiffrementSpki = table.Column<byte[]>(type: "BLOB", nullable: true),
                    SignatureSpki = table.Column<byte[]>(type: "BLOB", nullable: true),
                    MajLe = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Annuaire", x => x.UtilisateurId);
                });

            // The composite key (CompteId, UtilisateurId) allows at most one ClesEpinglees row per
            // user within each account, while the same user can still appear once under each other
            // account. The current ChiffrementSpki and SignatureSpki pair is required.
            // NouvelleChiffrementSpki and NouvelleSignatureSpki are nullable, so they can stay
            // empty while the current pair is always present. Empreinte is declared with at most
            // 64 characters.
            migrationBuilder.CreateTable(
                name: "ClesEpinglees",
                columns: table => new
                {
                    CompteId = table.Column<Guid>(type: "TEXT", nullable: false),
                    UtilisateurId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    ChiffrementSpki = table.Column<byte[]>(type: "BLOB", nullable: false),
                    SignatureSpki = table.Column<byte[]>(type: "BLOB", nullable: false),
                    Empreinte = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    DatePremiereVue = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EstVerifiee = table.Column<bool>(type: "INTEGER", nullable: false),
                    NouvelleChiffrementSpki = table.Column<byte[]>(type: "BLOB", nullable: true),
                    NouvelleSignatureSpki = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    // CompteId comes first in the key, so lookups by account alone can use the
                    // key's leading column.
                    table.PrimaryKey("PK_ClesEpinglees", x => new { x.CompteId, x.UtilisateurId });
                });

            // EtatsReleve holds at most one row per account, because CompteId alone is the key.
            // Both cursors are DateTimeOffset values stored as TEXT and, like DerniereReleve, they
            // are nullable, so a new row can have none of them set. JourConsommation is a required
            // DateOnly. MessagesEnvoyesJour is an int, whereas OctetsEnvoyesJour is a long so that
            // a byte total beyond the int range still fits, for example 3,000,000,000.
            migrationBuilder.CreateTable(
                name: "EtatsReleve",
                columns: table => new
                {
                    CompteId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CurseurMessages = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    CurseurAccuses = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    DerniereReleve = table.Column<DateTime>(type: "TEXT", nullable: true),
                    JourConsommation = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    MessagesEnvoyesJour = table.Column<int>(type: "INTEGER", nullable: false),
                    OctetsEnvoyesJour = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EtatsReleve", x => x.CompteId);
                });

            // Each Messages row has its own Guid Id, which the two child tables reference.
            // MessageId is a separate string of up to 128 characters, and it is unique only within
            // one account, through the index created at the end of Up. CorpsProtege is a required
            // BLOB, while EnvoiEnAttenteProtege, EcheanceReponse, DateReception, EtatAction and
            // ReponseAMessageId are nullable. TacheJointeJson is the only text column declared
            // without a maximum length.
            migrationBuilder.CreateTable(
                name: "Messages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CompteId = table.Column<Guid>(type: "TEXT", nullable: false),
                    MessageId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    ConversationId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Dossier = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    ExpediteurId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    ExpediteurNom = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    ExpediteurPosteCode = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Objet = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    CorpsProtege = table.Column<byte[]>(type: "BLOB", nullable: false),
                    Type = table.Column<string>(type: "TEXT", maxLength: 24, nullable: false),
                    Precedence = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    Classification = table.Column<string>(type: "TEXT", maxLength: 24, nullable: false),
                    Sens = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    ActionAttendue = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    EtatAction = table.Column<string>(type: "TEXT", maxLength: 24, nullable: true),
                    EcheanceReponse = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ReponseAMessageId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    DateCreation = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DateReception = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EstLu = table.Column<bool>(type: "INTEGER", nullable: false),
                    EstSuivi = table.Column<bool>(type: "INTEGER", nullable: false),
                    EtatDistribution = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    EnvoiEnAttenteProtege = table.Column<byte[]>(type: "BLOB", nullable: true),
                    TacheJointeJson = table.Column<string>(type: "TEXT", nullable: true),
                    MotifQuarantaine = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key. The uniqueness of MessageId within an account comes from
                    // IX_Messages_CompteId_MessageId, not from this constraint.
                    table.PrimaryKey("PK_Messages", x => x.Id);
                });

            // Trousseaux is keyed by CompteId alone, so an account has at most one row.
            // UtilisateurId is stored but is neither part of the key nor indexed. All five
            // key-material BLOBs and DateCreation are required, so a row cannot be inserted with
            // any of them null.
            migrationBuilder.CreateTable(
                name: "Trousseaux",
                columns: table => new
                {
                    CompteId = table.Column<Guid>(type: "TEXT", nullable: false),
                    UtilisateurId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    ChiffrementPrivProtege = table.Column<byte[]>(type: "BLOB", nullable: false),
                    SignaturePrivProtege = table.Column<byte[]>(type: "BLOB", nullable: false),
                    CleSecoursProtegee = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ChiffrementSpki = table.Column<byte[]>(type: "BLOB", nullable: false),
                    SignatureSpki = table.Column<byte[]>(type: "BLOB", nullable: false),
                    DateCreation = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Trousseaux", x => x.CompteId);
                });

            // MessageDestinataires is created after Messages because its foreign key names
            // Messages as the principal table. Each row has its own Guid Id and nothing makes
            // (MessageLocalId, UtilisateurId) unique, so the same user can appear more than once
            // for one message. EstCopie, Etat and the nullable DateAccuse are stored separately
            // for each recipient row.
            migrationBuilder.CreateTable(
                name: "MessageDestinataires",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    MessageLocalId = table.Column<Guid>(type: "TEXT", nullable: false),
                    UtilisateurId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    PosteCode = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    EstCopie = table.Column<bool>(type: "INTEGER", nullable: false),
                    Etat = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    DateAccuse = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MessageDestinataires", x => x.Id);
                    // Deleting a Messages row deletes every MessageDestinataires row whose
                    // MessageLocalId equals its Id, so recipient rows never outlive their message.
                    // For example, deleting a message that has three recipients removes four rows
                    // in total.
                    table.ForeignKey(
                        name: "FK_MessageDestinataires_Messages_MessageLocalId",
                        column: x => x.MessageLocalId,
                        principalTable: "Messages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // MessagePiecesJointes follows the same pattern as MessageDestinataires: a Guid Id, a
            // required MessageLocalId pointing to Messages.Id, and a cascade delete. Taille is a
            // long stored as INTEGER. Nom allows 256 characters, whereas NomFichierLocal allows
            // 128.
            migrationBuilder.CreateTable(
                name: "MessagePiecesJointes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    MessageLocalId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Nom = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    NomFichierLocal = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Taille = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MessagePiecesJointes", x => x.Id);
                    // Deleting a message also deletes its attachment rows. Any file named by
                    // NomFichierLocal lives outside the database, and this constraint does not
                    // remove it.
                    table.ForeignKey(
                        name: "FK_MessagePiecesJointes_Messages_MessageLocalId",
                        column: x => x.MessageLocalId,
                        principalTable: "Messages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index on PosteId is not unique, so several Annuaire entries may share one
            // PosteId while lookups by that column avoid a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_Annuaire_PosteId",
                table: "Annuaire",
                column: "PosteId");

            // Indexing the foreign key column lets the database find the recipients of one
            // message, including during a cascade delete, without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_MessageDestinataires_MessageLocalId",
                table: "MessageDestinataires",
                column: "MessageLocalId");

            // This index on MessageLocalId does the same for attachments.
            migrationBuilder.CreateIndex(
                name: "IX_MessagePiecesJointes_MessageLocalId",
                table: "MessagePiecesJointes",
                column: "MessageLocalId");

            // This composite index is not unique. Because CompteId leads, it serves queries on
            // CompteId alone or on CompteId with ConversationId, but not queries on ConversationId
            // alone.
            migrationBuilder.CreateIndex(
                name: "IX_Messages_CompteId_ConversationId",
                table: "Messages",
                columns: new[] { "CompteId", "ConversationId" });

            // The column order is CompteId, Dossier, DateCreation. A query that fixes one account
            // and one folder can therefore read the matching rows already ordered by DateCreation
            // from the index.
            migrationBuilder.CreateIndex(
                name: "IX_Messages_CompteId_Dossier_DateCreation",
                table: "Messages",
                columns: new[] { "CompteId", "Dossier", "DateCreation" });

            // This index is unique, so a second row with the same CompteId and MessageId is
            // rejected and the insert fails. The same MessageId under a different CompteId is
            // accepted.
            migrationBuilder.CreateIndex(
                name: "IX_Messages_CompteId_MessageId",
                table: "Messages",
                columns: new[] { "CompteId", "MessageId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also removes its own indexes and foreign keys, so Down needs no
            // separate DropIndex calls.
            migrationBuilder.DropTable(name: "Annuaire");

            migrationBuilder.DropTable(name: "ClesEpinglees");

            migrationBuilder.DropTable(name: "EtatsReleve");

            // MessageDestinataires and MessagePiecesJointes are dropped before Messages, because
            // their foreign keys reference it.
            migrationBuilder.DropTable(name: "MessageDestinataires");

            migrationBuilder.DropTable(name: "MessagePiecesJointes");

            migrationBuilder.DropTable(name: "Trousseaux");

            // Messages is dropped last, once no remaining table refers to it.
            migrationBuilder.DropTable(name: "Messages");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            // CleEpinglee maps to ClesEpinglees with the same composite key as the table. Neither
            // key property is marked ValueGeneratedOnAdd, so EF Core supplies neither part, and
            // both CompteId and UtilisateurId come from the code that creates the entity.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.CleEpinglee", b =>
                {
                    b.Property<Guid>("CompteId")
                        .HasColumnType("TEXT");

                    // UtilisateurId has no IsRequired call yet is not nullable, because it belongs
                    // to the primary key.
                    b.Property<string>("UtilisateurId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // After the key properties, the remaining properties are listed in
                    // alphabetical order, and that order does not change the mapping.
                    b.Property<byte[]>("ChiffrementSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<DateTime>("DatePremiereVue")
                        .HasColumnType("TEXT");

                    b.Property<string>("Empreinte")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstVerifiee")
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("NouvelleChiffrementSpki")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("NouvelleSignatureSpki")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("SignatureSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.HasKey("CompteId", "UtilisateurId");

                    b.ToTable("ClesEpinglees", (string)null);
                });

            // DestinataireMessageLocal maps to MessageDestinataires. Its Id is
            // ValueGeneratedOnAdd, so EF Core generates the Guid when the entity is added without
            // a key value.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // DateAccuse is a DateTime?, which matches the nullable column. A non-nullable
                    // bool such as EstCopie needs no IsRequired call.
                    b.Property<DateTime?>("DateAccuse")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstCopie")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Etat")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("MessageLocalId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("PosteCode")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("UtilisateurId")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // This HasIndex call corresponds to IX_MessageDestinataires_MessageLocalId in
                    // Up.
                    b.HasIndex("MessageLocalId");

                    // Passing (string)null as the schema leaves the table in the default schema.
                    b.ToTable("MessageDestinataires", (string)null);
                });

            // EtatReleve's CompteId is ValueGeneratedOnAdd even though it identifies an account.
            // An entity added without a CompteId therefore receives a freshly generated Guid, and
            // code that wants the row tied to an existing account has to assign that account's
            // CompteId itself.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.EtatReleve", b =>
                {
                    b.Property<Guid>("CompteId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset?>("CurseurAccuses")
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset?>("CurseurMessages")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DerniereReleve")
                        .HasColumnType("TEXT");

                    // JourConsommation is a non-nullable DateOnly, stored as TEXT like the other
                    // date and time values.
                    b.Property<DateOnly>("JourConsommation")
                        .HasColumnType("TEXT");

                    b.Property<int>("MessagesEnvoyesJour")
                        .HasColumnType("INTEGER");

                    // OctetsEnvoyesJour is a long while MessagesEnvoyesJour is an int, and both
                    // map to the INTEGER columns created in Up.
                    b.Property<long>("OctetsEnvoyesJour")
                        .HasColumnType("INTEGER");

                    b.HasKey("CompteId");

                    b.ToTable("EtatsReleve", (string)null);
                });

            // FicheAnnuaireLocale is the entity behind the Annuaire table. It is keyed by the
            // UtilisateurId string, which EF Core does not generate.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.FicheAnnuaireLocale", b =>
                {
                    b.Property<string>("UtilisateurId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("ChiffrementSpki")
                        .HasColumnType("BLOB");

                    // CompteId is a Guid?, which is what makes the Annuaire column nullable.
                    b.Property<Guid?>("CompteId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstActif")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Grade")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("MajLe")
                        .HasColumnType("TEXT");

                    b.Property<string>("NomAffiche")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("PosteId")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("SignatureSpki")
                        .HasColumnType("BLOB");

                    b.HasKey("UtilisateurId");

                    // This index corresponds to IX_Annuaire_PosteId in Up.
                    b.HasIndex("PosteId");

                    b.ToTable("Annuaire", (string)null);
                });

            // MessageLocal maps to Messages with a generated Guid Id. Its two child collections
            // are wired up in the relationship blocks after the entity definitions.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.MessageLocal", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("ActionAttendue")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<string>("Classification")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("CompteId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ConversationId")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // CorpsProtege is required, while the other BLOB on this entity,
                    // EnvoiEnAttenteProtege, is optional.
                    b.Property<byte[]>("CorpsProtege")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<DateTime>("DateCreation")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DateReception")
                        .HasColumnType("TEXT");

                    b.Property<string>("Dossier")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("EcheanceReponse")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("EnvoiEnAttenteProtege")
                        .HasColumnType("BLOB");

                    b.Property<bool>("EstLu")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstSuivi")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EtatAction")
                        .HasMaxLength(24)
                        .HasColumnType("TEXT");

                    b.Property<string>("EtatDistribution")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExpediteurId")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExpediteurNom")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExpediteurPosteCode")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("MessageId")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("MotifQuarantaine")
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    b.Property<string>("Objet")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("Precedence")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<string>("ReponseAMessageId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("Sens")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    // TacheJointeJson is the only string property of MessageLocal with no
                    // HasMaxLength call.
                    b.Property<string>("TacheJointeJson")
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CompteId", "ConversationId");

                    // Only this index on MessageLocal is unique; the other two allow duplicate
                    // values.
                    b.HasIndex("CompteId", "MessageId")
                        .IsUnique();

                    b.HasIndex("CompteId", "Dossier", "DateCreation");

                    b.ToTable("Messages", (string)null);
                });

            // PieceJointeLocale mirrors DestinataireMessageLocal, with a generated Guid Id and an
            // indexed MessageLocalId.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.PieceJointeLocale", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("MessageLocalId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nom")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("NomFichierLocal")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Taille is a long, so attachment sizes beyond the int range fit, for example
                    // 5,000,000,000.
                    b.Property<long>("Taille")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("MessageLocalId");

                    b.ToTable("MessagePiecesJointes", (string)null);
                });

            // TrousseauLocal is keyed by CompteId, which, as on EtatReleve, is marked
            // ValueGeneratedOnAdd. Every byte array here is IsRequired, matching the non-nullable
            // BLOB columns.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.TrousseauLocal", b =>
                {
                    b.Property<Guid>("CompteId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("ChiffrementPrivProtege")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("ChiffrementSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("CleSecoursProtegee")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<DateTime>("DateCreation")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("SignaturePrivProtege")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("SignatureSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("UtilisateurId")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.HasKey("CompteId");

                    b.ToTable("Trousseaux", (string)null);
                });

            // HasOne with a null navigation means DestinataireMessageLocal has no property
            // pointing back to its message, while WithMany names the Destinataires collection on
            // MessageLocal. IsRequired makes MessageLocalId mandatory, and the cascade matches the
            // foreign key created in Up.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("Destinataires")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The same required, cascading relationship links each PieceJointeLocale to its
            // MessageLocal, through the PiecesJointes collection.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.PieceJointeLocale", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("PiecesJointes")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Destinataires and PiecesJointes are declared as navigations of MessageLocal, the
            // collection side of the two relationships above.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.MessageLocal", b =>
                {
                    b.Navigation("Destinataires");

                    b.Navigation("PiecesJointes");
                });
#pragma warning restore 612, 618
        }
    }
}
