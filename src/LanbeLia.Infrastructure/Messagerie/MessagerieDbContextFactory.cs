using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace LanbeLia.Infrastructure.Messagerie;

/// <summary>
/// Fabrique utilisée seulement par les outils EF Core de conception (migrations). Le chemin relatif
/// se résout depuis le répertoire de travail de l'outil ; les arguments sont ignorés.
/// </summary>
public sealed class MessagerieDbContextFactory : IDesignTimeDbContextFactory<MessagerieDbContext>
{
    public MessagerieDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<MessagerieDbContext>()
            .UseSqlite("Data Source=messagerie.db");
        return new MessagerieDbContext(optionsBuilder.Options);
    }
}
