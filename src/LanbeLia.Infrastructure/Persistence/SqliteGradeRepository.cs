using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Referentiels;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqliteGradeRepository(PlanificationDbContext db) : IGradeRepository
{
    public async Task<IReadOnlyList<GradePersonnalise>> ListerAsync(CancellationToken cancellationToken = default)
        => await db.GradesPersonnalises.AsNoTracking().OrderBy(g => g.Code).ToListAsync(cancellationToken);

    /// <summary>
    /// The code is normalized with CatalogueGrades.NormaliserCode before the query. A grade is
    /// found only if its stored Code equals that normalized form.
    /// </summary>
    public Task<GradePersonnalise?> GetByCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        var c = CatalogueGrades.NormaliserCode(code);
        return db.GradesPersonnalises.AsNoTracking().FirstOrDefaultAsync(g => g.Code == c, cancellationToken);
    }

    public async Task AjouterAsync(GradePersonnalise grade, CancellationToken cancellationToken = default)
    {
        // Unlike the account repository, the added grade stays tracked by the context after the
        // save.
        db.GradesPersonnalises.Add(grade);
        await db.SaveChangesAsync(cancellationToken);
    }
}
