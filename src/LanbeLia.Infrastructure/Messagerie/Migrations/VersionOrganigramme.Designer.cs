using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using LanbeLia.Infrastructure.Messagerie;

#nullable disable

namespace LanbeLia.Infrastructure.Messagerie.Migrations
{
    [DbContext(typeof(MessagerieDbContext))]
    [Migration("20261003182142_VersionOrganigramme")]
    partial class VersionOrganigramme
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.9");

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

                    b.HasIndex("MessageLocalId");

                    b.ToTable("MessageDestinataires");
                });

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

                    b.Property<DateOnly>("JourConsommation")
                        .HasColumnType("TEXT");

                    b.Property<int>("MessagesEnvoyesJour")
                        .HasColumnType("INTEGER");

                    b.Property<long>("OctetsEnvoyesJour")
                        .HasColumnType("INTEGER");

                    b.Property<long>("VersionOrganigramme")
                        .HasColumnType("INTEGER");

                    b.HasKey("CompteId");

                    b.ToTable("EtatsReleve");
                });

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

                    b.HasKey("UtilisateurId");

                    b.HasIndex("PosteId");

                    b.ToTable("Annuaire");
                });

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

                    b.HasIndex("CompteId", "MessageId")
                        .IsUnique();

                    b.HasIndex("CompteId", "Dossier", "DateCreation");

                    b.ToTable("Messages");
                });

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

            modelBuilder.Entity("LanbeLia.Domain.Messagerie.DestinataireMessageLocal", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("Destinataires")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("LanbeLia.Domain.Messagerie.PieceJointeLocale", b =>
                {
                    b.HasOne("LanbeLia.Domain.Messagerie.MessageLocal", null)
                        .WithMany("PiecesJointes")
                        .HasForeignKey("MessageLocalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("LanbeLia.Domain.Messagerie.MessageLocal", b =>
                {
                    b.Navigation("Destinataires");

                    b.Navigation("PiecesJointes");
                });
#pragma warning restore 612, 618
        }
    }
}
