#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using LanbeLia.Infrastructure.Data;

#nullable disable

namespace LanbeLia.Infrastructure.Data.Migrations
{
    [DbContext(typeof(PlanificationDbContext))]
    [Migration("20260909233422_InitialHierarchyCommandement")]
    partial class InitialHierarchyCommandement
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.9");

            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("CodeComplet")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    b.Property<int>("Niveau")
                        .HasColumnType("INTEGER");

                    b.Property<System.Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentLocal")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<System.Guid>("StructureAuteurId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CodeComplet")
                        .IsUnique();

                    b.HasIndex("ParentId");

                    b.HasIndex("StructureAuteurId");

                    b.ToTable("Nomenclature", (string)null);

                    b.HasData(
                        new
                        {
                            Id = new System.Guid("c1000001-0001-4001-8001-000000000001"),
                            CodeComplet = "1",
                            Libelle = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
                            Niveau = 1,
                            SegmentLocal = "1",
                            StructureAuteurId = new System.Guid("b1000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            Id = new System.Guid("c1000002-0002-4002-8002-000000000002"),
                            CodeComplet = "2",
                            Libelle = "DOMAINE 2 : FORMATION ET ENTRAINEMENT",
                            Niveau = 1,
                            SegmentLocal = "2",
                            StructureAuteurId = new System.Guid("b1000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            Id = new System.Guid("c1000003-0003-4003-8003-000000000003"),
                            CodeComplet = "3",
                            Libelle = "DOMAINE 3 : LOGISTIQUE ET SOUTIEN",
                            Niveau = 1,
                            SegmentLocal = "3",
                            StructureAuteurId = new System.Guid("b1000001-0001-4001-8001-000000000001")
                        },
                        new
                        {
                            Id = new System.Guid("c2000011-0011-4011-8011-000000000011"),
                            CodeComplet = "1.1",
                            Libelle = "1.1. Appliquer rigoureusement le règlement de discipline générale",
                            Niveau = 2,
                            ParentId = new System.Guid("c1000001-0001-4001-8001-000000000001"),
                            SegmentLocal = "1",
                            StructureAuteurId = new System.Guid("b2000002-0002-4002-8002-000000000002")
                        },
                        new
                        {
                            Id = new System.Guid("c2000021-0021-4021-8021-000000000021"),
                            CodeComplet = "2.1",
                            Libelle = "2.1. Moderniser les dispositifs pédagogiques",
                            Niveau = 2,
                            ParentId = new System.Guid("c1000002-0002-4002-8002-000000000002"),
                            SegmentLocal = "1",
                            StructureAuteurId = new System.Guid("b2000002-0002-4002-8002-000000000002")
                        },
                        new
                        {
                            Id = new System.Guid("c3000111-0111-4111-8111-000000000111"),
                            CodeComplet = "1.1.1",
                            Libelle = "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC",
                            Niveau = 3,
                            ParentId = new System.Guid("c2000011-0011-4011-8011-000000000011"),
                            SegmentLocal = "1",
                            StructureAuteurId = new System.Guid("b3000003-0003-4003-8003-000000000003")
                        },
                        new
                        {
                            Id = new System.Guid("c3000211-0211-4211-8211-000000000211"),
                            CodeComplet = "2.1.1",
                            Libelle = "2.1.1. Actualiser les modules de management",
                            Niveau = 3,
                            ParentId = new System.Guid("c2000021-0021-4021-8021-000000000021"),
                            SegmentLocal = "1",
                            StructureAuteurId = new System.Guid("b3000003-0003-4003-8003-000000000003")
                        });
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Activite")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("TEXT");

                    b.Property<string>("CategorieTitre")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("CibleReference")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<int>("CibleT1")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT2")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT3")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CibleT4")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodeHierarchique")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<string>("CommentairesJustificatifs")
                        .IsRequired()
                        .HasMaxLength(2048)
                        .HasColumnType("TEXT");

                    b.Property<string>("IndicateurPerformance")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("MoisPlanifies")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("MoyensVerification")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<System.Guid?>("NomenclatureId")
                        .HasColumnType("TEXT");

                    b.Property<int>("ResultatAttenduPeriode")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ResultatObtenuPeriode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SourceFonds")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("SourceVerificationObtenue")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("Statut")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<System.Guid?>("StructureProprietaireId")
                        .HasColumnType("TEXT");

                    b.Property<string>("StructureResponsable")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("TacheDetail")
                        .IsRequired()
                        .HasMaxLength(1024)
                        .HasColumnType("TEXT");

                    b.Property<string>("UniteMesure")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("Nombre");

                    b.HasKey("Id");

                    b.HasIndex("NomenclatureId");

                    b.HasIndex("StructureProprietaireId");

                    b.ToTable("Activites", (string)null);

                    b.HasData(
                        new
                        {
                            Id = new System.Guid("a1111111-1111-4111-8111-111111111111"),
                            Activite = "1.1. Appliquer rigoureusement le règlement de discipline générale",
                            CategorieTitre = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
                            CibleReference = "01",
                            CibleT1 = 1,
                            CibleT2 = 1,
                            CibleT3 = 1,
                            CibleT4 = 1,
                            CodeHierarchique = "1.1.1",
                            CommentairesJustificatifs = "",
                            IndicateurPerformance = "Nombre de rapports réalisés",
                            MoisPlanifies = "J,F,M,A,M,J,J,A,S,O,N,D",
                            MoyensVerification = "Compte-rendu",
                            NomenclatureId = new System.Guid("c3000111-0111-4111-8111-000000000111"),
                            ResultatAttenduPeriode = 1,
                            ResultatObtenuPeriode = 0,
                            SourceFonds = "Programmation Budgétaire",
                            SourceVerificationObtenue = "",
                            Statut = "NonCommence",
                            StructureProprietaireId = new System.Guid("b3000003-0003-4003-8003-000000000003"),
                            StructureResponsable = "DPMAA",
                            TacheDetail = "1.1.1. Sensibiliser les personnels sur le règlement de discipline en vigueur dans les FAC",
                            UniteMesure = "Nombre"
                        },
                        new
                        {
                            Id = new System.Guid("a2222222-2222-4222-8222-222222222222"),
                            Activite = "2.1. Moderniser les dispositifs pédagogiques",
                            CategorieTitre = "DOMAINE 2 : FORMATION ET ENTRAINEMENT",
                            CibleReference = "01",
                            CibleT1 = 1,
                            CibleT2 = 0,
                            CibleT3 = 0,
                            CibleT4 = 0,
                            CodeHierarchique = "2.1.1",
                            CommentairesJustificatifs = "",
                            IndicateurPerformance = "Nombre de programmes élaborés",
                            MoisPlanifies = "J,F,M,A,M,J,J,A,S,O,N,D",
                            MoyensVerification = "Compte-rendu",
                            NomenclatureId = new System.Guid("c3000211-0211-4211-8211-000000000211"),
                            ResultatAttenduPeriode = 1,
                            ResultatObtenuPeriode = 0,
                            SourceFonds = "Programmation Budgétaire",
                            SourceVerificationObtenue = "",
                            Statut = "NonCommence",
                            StructureProprietaireId = new System.Guid("b3000003-0003-4003-8003-000000000003"),
                            StructureResponsable = "DIAA, BA",
                            TacheDetail = "2.1.1. Actualiser les modules de management",
                            UniteMesure = "Nombre"
                        });
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ParametresLocaux", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AnneePlanification")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Lieu")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("PrefixeReference")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<System.Guid>("StructureActiveId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("StructureActiveId");

                    b.ToTable("ParametresLocaux", (string)null);

                    b.HasData(
                        new
                        {
                            Id = 1,
                            AnneePlanification = 2026,
                            Lieu = "Brazzaville",
                            PrefixeReference = "FAC/EMAA/EM.-",
                            StructureActiveId = new System.Guid("b3000003-0003-4003-8003-000000000003")
                        });
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.Property<System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Libelle")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<int>("Niveau")
                        .HasColumnType("INTEGER");

                    b.Property<System.Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Sigle")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<string>("TypeStructure")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    b.HasIndex("Sigle")
                        .IsUnique();

                    b.ToTable("Structures", (string)null);

                    b.HasData(
                        new
                        {
                            Id = new System.Guid("b1000001-0001-4001-8001-000000000001"),
                            EstActive = true,
                            Libelle = "Ministère de la Défense Nationale",
                            Niveau = 1,
                            Sigle = "MDN",
                            TypeStructure = "Ministere"
                        },
                        new
                        {
                            Id = new System.Guid("b2000002-0002-4002-8002-000000000002"),
                            EstActive = true,
                            Libelle = "Chef d'État-Major Général des Forces Armées Congolaises",
                            Niveau = 2,
                            ParentId = new System.Guid("b1000001-0001-4001-8001-000000000001"),
                            Sigle = "CEMGA",
                            TypeStructure = "Cemga"
                        },
                        new
                        {
                            Id = new System.Guid("b3000003-0003-4003-8003-000000000003"),
                            EstActive = true,
                            Libelle = "État-Major de l'Armée de l'Air",
                            Niveau = 3,
                            ParentId = new System.Guid("b2000002-0002-4002-8002-000000000002"),
                            Sigle = "EMAA",
                            TypeStructure = "EtatMajorArmee"
                        },
                        new
                        {
                            Id = new System.Guid("b3000004-0004-4004-8004-000000000004"),
                            EstActive = true,
                            Libelle = "Commandement de Zone Nord (stub)",
                            Niveau = 3,
                            ParentId = new System.Guid("b2000002-0002-4002-8002-000000000002"),
                            Sigle = "COMZ-N",
                            TypeStructure = "CommandementZone"
                        });
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.HasOne("LanbeLia.Domain.Models.ElementNomenclature", "Parent")
                        .WithMany("Enfants")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureAuteur")
                        .WithMany()
                        .HasForeignKey("StructureAuteurId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Parent");

                    b.Navigation("StructureAuteur");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.LigneActivitePlanifiee", b =>
                {
                    b.HasOne("LanbeLia.Domain.Models.ElementNomenclature", "Nomenclature")
                        .WithMany()
                        .HasForeignKey("NomenclatureId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureProprietaire")
                        .WithMany()
                        .HasForeignKey("StructureProprietaireId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Nomenclature");

                    b.Navigation("StructureProprietaire");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ParametresLocaux", b =>
                {
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "StructureActive")
                        .WithMany()
                        .HasForeignKey("StructureActiveId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("StructureActive");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.HasOne("LanbeLia.Domain.Models.StructureOrganisationnelle", "Parent")
                        .WithMany("Enfants")
                        .HasForeignKey("ParentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Parent");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.ElementNomenclature", b =>
                {
                    b.Navigation("Enfants");
                });

            modelBuilder.Entity("LanbeLia.Domain.Models.StructureOrganisationnelle", b =>
                {
                    b.Navigation("Enfants");
                });
#pragma warning restore 612, 618
        }
    }
}
