/*
 * Describes the SQLite schema that MessagerieDbContext maps for local messaging: seven entity
 * types, each bound to its own table, with column types, lengths, keys and indexes. Entities are
 * named by string rather than by CLR type. The model is built in three passes: columns and keys
 * for every entity, then the two required relationships that tie recipients and attachments to a
 * message, then the collection navigations on MessageLocal. EF Core migrations compare this model
 * with the current DbContext model to work out what the next migration must change, so an edit
 * here alters that comparison.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite;
using LanbeLia.Infrastructure.Messagerie;

#nullable disable

namespace LanbeLia.Infrastructure.Messagerie.Migrations
{
    [DbContext(typeof(MessagerieDbContext))]
    partial class MessagerieDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Relationships are declared only after every entity has its columns, by reopening
        /// entities by name in later blocks, so each foreign key points at an entity that already
        /// exists in the model.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core version this model was written for; it is metadata and does not
            // map to any table or column.
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            // The composite key on CompteId and UtilisateurId allows one pinned-key row per user
            // within each account, so pinning the same user twice for one account conflicts on
            // insert.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.CleEpinglee", b =>
                {
                    b.Property<Guid>("CompteId")
                        .HasColumnType("TEXT");

                    // There is no IsRequired here, yet as part of the primary key the column is
                    // still non-nullable, since EF Core never allows null key columns.
                    b.Property<string>("UtilisateurId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // The byte arrays are stored as raw BLOBs; ChiffrementSpki and SignatureSpki
                    // are required, so a pinned row cannot be saved without both.
                    b.Property<byte[]>("ChiffrementSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    // With the SQLite provider, DateTime values are stored as text timestamps, so
                    // comparisons made in SQL are string comparisons of that format.
                    b.Property<DateTime>("DatePremiereVue")
                        .HasColumnType("TEXT");

                    // The length limit lives in the EF model only; the column type is plain TEXT,
                    // and SQLite itself does not reject longer strings.
                    b.Property<string>("Empreinte")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // A bool is stored as an INTEGER holding 0 or 1.
                    b.Property<bool>("EstVerifiee")
                        .HasColumnType("INTEGER");

                    // NouvelleChiffrementSpki and NouvelleSignatureSpki are nullable, unlike the
                    // two required key columns, so a row can exist without them.
                    b.Property<byte[]>("NouvelleChiffrementSpki")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("NouvelleSignatureSpki")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("SignatureSpki")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.HasKey("CompteId", "UtilisateurId");

                    b.ToTable("ClesEpinglees");
                });

            // Recipient rows belong to a message through MessageLocalId; the relationship itself
            // is configured further down.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    // ValueGeneratedOnAdd on a Guid key makes EF Core create the Guid on the
                    // client when the entity is added with an empty Id.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DateAccuse")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstCopie")
                        .HasColumnType("INTEGER");

                    // Etat is kept as a string of at most 16 characters, so whatever values the
                    // domain uses are stored as text rather than as numbers.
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

                    // This index on the foreign key serves lookups of a message's recipients and
                    // the cascade delete from Messages.
                    b.HasIndex("MessageLocalId");

                    b.ToTable("MessageDestinataires");
                });

            // Keyed by CompteId alone, this table holds at most one state row per account.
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

                    // DateOnly is stored as text and, unlike the cursor columns, is not nullable,
                    // so every row carries a day value.
                    b.Property<DateOnly>("JourConsommation")
                        .HasColumnType("TEXT");

                    b.Property<int>("MessagesEnvoyesJour")
                        .HasColumnType("INTEGER");

                    // SQLite INTEGER holds 64-bit values, so both the int and long counters fit
                    // without loss.
                    b.Property<long>("OctetsEnvoyesJour")
                        .HasColumnType("INTEGER");

                    b.Property<long>("VersionOrganigramme")
                        .HasColumnType("INTEGER");

                    b.HasKey("CompteId");

                    b.ToTable("EtatsReleve");
                });

            // Directory entries are keyed by UtilisateurId, so there is one entry per user; both
            // key blobs and CompteId are optional here.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.FicheAnnuaireLocale", b =>
                {
                    b.Property<string>("UtilisateurId")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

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

                    // A string primary key is used as given; no value generation applies to it.
                    b.HasKey("UtilisateurId");

                    b.HasIndex("PosteId");

                    b.ToTable("Annuaire");
                });

            // Messages carries the encrypted content and metadata; the recipients and attachments
            // tables hang off its Id.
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

                    // CorpsProtege is required, so every stored message must have a body blob,
                    // even if empty.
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

                    // A nullable DateOnly: null leaves the message with no reply deadline stored.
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

                    // TacheJointeJson has no max length, so any text size is accepted.
                    b.Property<string>("TacheJointeJson")
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Its leading column CompteId lets this index also serve queries filtered on
                    // the account alone.
                    b.HasIndex("CompteId", "ConversationId");

                    // MessageId is unique per account only: the same MessageId may exist under two
                    // accounts, but a second row for one account fails at SaveChanges.
                    b.HasIndex("CompteId", "MessageId")
                        .IsUnique();

                    // This matches a listing filtered by account and folder and ordered by
                    // DateCreation.
                    b.HasIndex("CompteId", "Dossier", "DateCreation");

                    b.ToTable("Messages");
                });

            // An attachment row records the display name, the local file name and the size in
            // bytes, and is tied to its message.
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

                    b.ToTable("MessagePiecesJointes");
                });

            // One keyring per account, keyed by CompteId; all key blobs are required, so a partial
            // keyring cannot be saved.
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

                    b.ToTable("Trousseaux");
                });

            // Deleting a Messages row removes its MessageDestinataires rows; IsRequired means a
            // recipient cannot exist without a message.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    // The null navigation name means the recipient has no reference back to its
                    // message; only the collection side exists.
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("Destinataires")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Attachments follow the same rule: they are deleted along with their message, and
            // each must point at an existing message.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.PieceJointeLocale", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("PiecesJointes")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // These navigation names must match the WithMany names above, or the collections would
            // not line up with the foreign keys.
            modelBuilder.Entity("LanbeLia.Domain.Messagerie.MessageLocal", b =>
                {
                    b.Navigation("Destinataires");

                    b.Navigation("PiecesJointes");
                });
#pragma warning restore 612, 618
        }
    }
}
