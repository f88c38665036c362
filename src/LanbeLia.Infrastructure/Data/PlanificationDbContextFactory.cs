/*
 * Gives EF Core design-time tools, such as migrations, a SQLite-backed PlanificationDbContext
 * without going through the application's own startup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace LanbeLia.Infrastructure.Data;

public sealed class PlanificationDbContextFactory : IDesignTimeDbContextFactory<PlanificationDbContext>
{
    public PlanificationDbContext CreateDbContext(string[] args)
    {
        // The relative path resolves against the tool's working directory, and the args passed in
        // are ignored.
        var optionsBuilder = new DbContextOptionsBuilder<PlanificationDbContext>()
            .UseSqlite("Data Source=planification.db");
        return new PlanificationDbContext(optionsBuilder.Options);
    }
}
