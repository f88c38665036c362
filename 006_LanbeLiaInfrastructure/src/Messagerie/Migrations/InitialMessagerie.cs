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
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run in an order where the two child tables, MessageDestinataires and
            // MessagePiecesJointes, go before Messages, whose Id their MessageLocalId foreign keys
            // point to; moving Messages earlier would drop a table that is still referenced.
            migrationBuilder.DropTable(name: "Annuaire");

            migrationBuilder.DropTable(name: "ClesEpinglees");

            migrationBuilder.DropTable(name: "EtatsReleve");

            migrationBuilder.DropTable(name: "MessageDestinataires");

            migrationBuilder.DropTable(name: "MessagePiecesJointes");

            migrationBuilder.DropTable(name: "Trousseaux");

            // Messages is dropped last because it is the only table other tables point to; the
            // remaining tables have no foreign keys between them, so their relative order is free.
            migrationBuilder.DropTable(name: "Messages");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This annotation records the EF Core tooling that produced the snapshot, not the
            // runtime the application targets; it is written by the tooling and should be left as
            // generated.
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            // The primary key is the pair (CompteId, UtilisateurId), so each account pins at most
            // one key entry per user; pinning again for the same user must update the row rather
            // than insert a second one.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.CleEpinglee", b =>
                {
                    b.Property<Guid>("CompteId")
                        .HasColumnType("TEXT");

                    b.Property<string>("UtilisateurId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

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

                    // The two Nouvelle* columns are nullable while ChiffrementSpki and
                    // SignatureSpki are required, so a row can hold a pinned key pair and, beside
                    // it, an optional second pair without losing the first.
                    b.Property<byte[]>("NouvelleChiffrementSpki")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("NouvelleSignatureSpki")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("SignatureSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    // Neither key column is marked as generated, so both values must be set by the
                    // caller before insert.
                    b.HasKey("CompteId", "UtilisateurId");

                    b.ToTable("ClesEpinglees", (string)null);
                });

            // A recipient row belongs to exactly one message through MessageLocalId; the cascade
            // configured further down removes it when its message is deleted.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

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

                    // This index serves the foreign key lookup, so loading or cascading the
                    // recipients of one message does not scan the whole table.
                    b.HasIndex("MessageLocalId");

                    b.ToTable("MessageDestinataires", (string)null);
                });

            // One row per account: CompteId is the whole key, so the two cursors, the last pull
            // time and the daily counters are shared by everything that account syncs.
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

                    // JourConsommation is the day the counters MessagesEnvoyesJour and
                    // OctetsEnvoyesJour refer to; OctetsEnvoyesJour is a long, so its INTEGER
                    // column holds 64-bit values.
                    b.Property<DateOnly>("JourConsommation")
                        .HasColumnType("TEXT");

                    b.Property<int>("MessagesEnvoyesJour")
                        .HasColumnType("INTEGER");

                    b.Property<long>("OctetsEnvoyesJour")
                        .HasColumnType("INTEGER");

                    b.HasKey("CompteId");

                    b.ToTable("EtatsReleve", (string)null);
                });

            // The directory is keyed by UtilisateurId alone, not per account, so one entry per
            // user is shared across local accounts; CompteId here is nullable and not part of the
            // key.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.FicheAnnuaireLocale", b =>
                {
                    b.Property<string>("UtilisateurId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Both key columns are nullable here, unlike in ClesEpinglees and Trousseaux,
                    // so a directory entry can exist before any public key is known for that user.
                    b.Property<byte[]>("ChiffrementSpki")
                        .HasColumnType("BLOB");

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

                    b.HasIndex("PosteId");

                    b.ToTable("Annuaire", (string)null);
                });

            // CompteId is the leading column of all three indexes below, so queries that filter by
            // account first can use any of them.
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

                    b.Property<string>("TacheJointeJson")
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CompteId", "ConversationId");

                    // This unique index lets the same MessageId appear under different accounts
                    // but only once per account; inserting a duplicate for the same account fails,
                    // so a received message seen twice must be detected and not inserted again.
                    b.HasIndex("CompteId", "MessageId")
                        .IsUnique();

                    // The order CompteId, Dossier, DateCreation matches a listing of one folder
                    // for one account sorted by creation date; reordering the columns would stop
                    // the index from serving that query.
                    b.HasIndex("CompteId", "Dossier", "DateCreation");

                    b.ToTable("Messages", (string)null);
                });

            // An attachment row stores only its name, size and the name of a local file; the
            // content lives outside the database, so deleting the row, including by cascade, does
            // not remove that file.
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

                    b.Property<long>("Taille")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("MessageLocalId");

                    b.ToTable("MessagePiecesJointes", (string)null);
                });

            // One key ring per account, keyed by CompteId; the private parts are held only in the
            // Protege columns, and every column here except CompteId and DateCreation is required.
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

            // Deleting a message deletes its recipients through this cascade; the relationship is
            // required, so a recipient cannot exist without a message.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("Destinataires")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Same rule for attachments: deleting a message removes its attachment rows in the
            // database, but any local files named by NomFichierLocal remain.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.PieceJointeLocale", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("PiecesJointes")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Destinataires and PiecesJointes are the collection navigations on the message that
            // the two relationships above fill; the child types have no navigation back to the
            // message.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.MessageLocal", b =>
                {
                    b.Navigation("Destinataires");

                    b.Navigation("PiecesJointes");
                });
#pragma warning restore 612, 618
        }
    }
}
