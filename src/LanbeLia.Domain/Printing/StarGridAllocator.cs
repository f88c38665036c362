namespace LanbeLia.Domain.Printing;

/// <summary>
/// Répartition des coefficients Star (WPF) en largeurs physiques. Dernière colonne absorbe les flottants.
/// </summary>
public static class StarGridAllocator
{
    /// <summary>
    /// Every column but the last is sized proportionally, and the last takes the remainder, so
    /// the widths always sum exactly to availableWidth despite rounding. Example: stars 1,1,1 over
    /// 100 gives 33.33, 33.33, 33.33 with the last absorbing the drift.
    /// </summary>
    public static IReadOnlyList<double> Allocate(IReadOnlyList<double> stars, double availableWidth)
    {
        if (availableWidth <= 0)
            throw new ArgumentOutOfRangeException(nameof(availableWidth), "La largeur utile doit être positive.");
        if (stars.Count == 0)
            throw new ArgumentException("Au moins une colonne est requise.", nameof(stars));

        // A negative coefficient can still pass this check if others outweigh it; it is only
        // rejected later inside the loop.
        double sum = stars.Sum();
        if (sum <= 0)
            throw new ArgumentException("La somme des coefficients Star doit être positive.", nameof(stars));

        var result = new double[stars.Count];
        double consumed = 0;
        for (int i = 0; i < stars.Count; i++)
        {
            if (stars[i] < 0)
                throw new ArgumentOutOfRangeException(nameof(stars), "Un coefficient Star ne peut pas être négatif.");

            // The last column's star value is never used for its width, only checked for sign.
            if (i == stars.Count - 1)
                result[i] = availableWidth - consumed;
            else
            {
                result[i] = availableWidth * (stars[i] / sum);
                consumed += result[i];
            }
        }

        return result;
    }
}
