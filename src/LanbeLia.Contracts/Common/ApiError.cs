/*
 * Carries an error as a required code paired with a readable message.
 */
namespace LanbeLia.Contracts.Common;

public sealed class ApiError
{
    public required string Code { get; init; }

    public required string Message { get; init; }
}
