/*
 * Maps the messaging entities onto EF Core tables: messages with their recipient and attachment
 * rows, per-account keyrings, per-account pinned correspondent keys, a directory cache and
 * per-account fetch states. OnModelCreating hands the ModelBuilder to one static method per
 * entity, and each method sets that entity's table name, key, column lengths and indexes.
 * Recipients and attachments have no set of their own here. They hang off MessageLocal through the
 * cascade relationships declared in ConfigureMessages. Enum properties are stored as their names,
 * so rows holding a renamed member's old name no longer convert back.
 */
using LanbeLia.Domain.Messagerie;
using Microsoft.EntityFrameworkCore;

namespace LanbeLia.Infrastructure.Messagerie;

/// <summary>
/// Base locale de la messagerie : messages et leurs destinataires et pièces jointes, trousseaux,
/// clés épinglées, annuaire en cache et états de relève. Les énumérations sont stockées par leur nom.
/// </summary>
public sealed class MessagerieDbContext : DbContext
{
    /// <summary>
    /// The caller supplies the options, including the provider, as the design-time factory does
    /// with its SQLite file; the context picks none itself.
    /// </summary>
    public MessagerieDbContext(DbContextOptions<MessagerieDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Each property is expression-bodied, so every access asks the context for its set and nothing
    /// is cached in a field.
    /// </summary>
    public DbSet<MessageLocal> Messages => Set<MessageLocal>();

    public DbSet<TrousseauLocal> Trousseaux => Set<TrousseauLocal>();

    public DbSet<CleEpinglee> ClesEpinglees => Set<CleEpinglee>();

    public DbSet<FicheAnnuaireLocale> Annuaire => Set<FicheAnnuaireLocale>();

    public DbSet<EtatReleve> EtatsReleve => Set<EtatReleve>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ConfigureMessages(modelBuilder);
        ConfigureDestinataires(modelBuilder);
        ConfigurePiecesJointes(modelBuilder);
        ConfigureTrousseaux(modelBuilder);
        ConfigureClesEpinglees(modelBuilder);
        ConfigureAnnuaire(modelBuilder);
        ConfigureEtatsReleve(modelBuilder);
    }

    private static void ConfigureMessages(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<MessageLocal>();
        b.ToTable("Messages");
        b.HasKey(x => x.Id);
        b.Property(x => x.MessageId).HasMaxLength(128).IsRequired();
        b.Property(x => x.ConversationId).HasMaxLength(128).IsRequired();
        // Dossier and the other enum columns hold member names, so each 16 or 24 character limit
        // has to fit the longest name of its enum.
        b.Property(x => x.Dossier).HasConversion<string>().HasMaxLength(16);
        b.Property(x => x.ExpediteurId).HasMaxLength(128).IsRequired();
        b.Property(x => x.ExpediteurNom).HasMaxLength(256).IsRequired();
        b.Property(x => x.ExpediteurPosteCode).HasMaxLength(64).IsRequired();
        b.Property(x => x.Objet).HasMaxLength(256).IsRequired();
        b.Property(x => x.CorpsProtege).IsRequired();
        b.Property(x => x.Type).HasConversion<string>().HasMaxLength(24);
        b.Property(x => x.Precedence).HasConversion<string>().HasMaxLength(16);
        b.Property(x => x.Classification).HasConversion<string>().HasMaxLength(24);
        b.Property(x => x.Sens).HasConversion<string>().HasMaxLength(16);
        b.Property(x => x.ActionAttendue).HasConversion<string>().HasMaxLength(16);
        // EtatAction is nullable: a message that awaits no action from this account has no state.
        b.Property(x => x.EtatAction).HasConversion<string>().HasMaxLength(24);
        b.Property(x => x.ReponseAMessageId).HasMaxLength(128);
        b.Property(x => x.EtatDistribution).HasConversion<string>().HasMaxLength(16);
        b.Property(x => x.MotifQuarantaine).HasMaxLength(512);
        // TacheJointeJson keeps no length limit.
        b.HasIndex(x => new { x.CompteId, x.ConversationId });
        // A MessageId is unique per account, not across accounts.
        b.HasIndex(x => new { x.CompteId, x.MessageId }).IsUnique();
        // Fits reading one account's folder in creation-date order: equality on CompteId and
        // Dossier, then a range or sort on DateCreation.
        b.HasIndex(x => new { x.CompteId, x.Dossier, x.DateCreation });
        // Deleting a message deletes its recipient and attachment rows; the attachment files are
        // not touched here.
        b.HasMany(x => x.Destinataires)
            .WithOne()
            .HasForeignKey(x => x.MessageLocalId)
            .OnDelete(DeleteBehavior.Cascade);
        // WithOne() declares no navigation back, so an attachment row knows its message only
        // through MessageLocalId, as recipients do.
        b.HasMany(x => x.PiecesJointes)
            .WithOne()
            .HasForeignKey(x => x.MessageLocalId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    /// <summary>
    /// Only the columns are set here; the MessageLocalId foreign key and its cascade come from
    /// ConfigureMessages.
    /// </summary>
    private static void ConfigureDestinataires(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<DestinataireMessageLocal>();
        b.ToTable("MessageDestinataires");
        b.HasKey(x => x.Id);
        b.Property(x => x.UtilisateurId).HasMaxLength(128).IsRequired();
        b.Property(x => x.Nom).HasMaxLength(256).IsRequired();
        b.Property(x => x.PosteCode).HasMaxLength(64).IsRequired();
        b.Property(x => x.Etat).HasConversion<string>().HasMaxLength(16);
    }

    private static void ConfigurePiecesJointes(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<PieceJointeLocale>();
        b.ToTable("MessagePiecesJointes");
        b.HasKey(x => x.Id);
        b.Property(x => x.Nom).HasMaxLength(256).IsRequired();
        b.Property(x => x.NomFichierLocal).HasMaxLength(128).IsRequired();
    }

    private static void ConfigureTrousseaux(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<TrousseauLocal>();
        b.ToTable("Trousseaux");
        // Keyed by CompteId alone, so each local account has one keyring, and adding a second one
        // for the same account is a key conflict; UtilisateurId is a plain column.
        b.HasKey(x => x.CompteId);
        b.Property(x => x.UtilisateurId).HasMaxLength(128).IsRequired();
        // All five key columns are required and have no length limit.
        b.Property(x => x.ChiffrementPrivProtege).IsRequired();
        b.Property(x => x.SignaturePrivProtege).IsRequired();
        b.Property(x => x.CleSecoursProtegee).IsRequired();
        b.Property(x => x.ChiffrementSpki).IsRequired();
        b.Property(x => x.SignatureSpki).IsRequired();
    }

    private static void ConfigureClesEpinglees(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<CleEpinglee>();
        b.ToTable("ClesEpinglees");
        // Pinned keys are kept per local account, then per correspondent.
        b.HasKey(x => new { x.CompteId, x.UtilisateurId });
        b.Property(x => x.UtilisateurId).HasMaxLength(128);
        b.Property(x => x.ChiffrementSpki).IsRequired();
        b.Property(x => x.SignatureSpki).IsRequired();
        b.Property(x => x.Empreinte).HasMaxLength(64).IsRequired();
        // EstEnConflit is computed from the Nouvelle* columns and has no column of its own.
        b.Ignore(x => x.EstEnConflit);
    }

    private static void ConfigureAnnuaire(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<FicheAnnuaireLocale>();
        b.ToTable("Annuaire");
        // Keyed by UtilisateurId with no CompteId, so one directory entry per user is shared by
        // all local accounts, unlike pinned keys.
        b.HasKey(x => x.UtilisateurId);
        b.Property(x => x.UtilisateurId).HasMaxLength(128);
        b.Property(x => x.NomAffiche).HasMaxLength(256).IsRequired();
        b.Property(x => x.Grade).HasMaxLength(64);
        // The index is not unique, so several users may share a PosteId.
        b.HasIndex(x => x.PosteId);
    }

    private static void ConfigureEtatsReleve(ModelBuilder modelBuilder)
    {
        var b = modelBuilder.Entity<EtatReleve>();
        b.ToTable("EtatsReleve");
        // Only the key is configured here; the other properties of a fetch state follow EF Core
        // conventions.
        b.HasKey(x => x.CompteId);
    }
}
