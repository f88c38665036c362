namespace LanbeLia.Domain.Exceptions;

/// <summary>Exception métier : violation d'une règle du domaine.</summary>
public sealed class DomainException(string message) : Exception(message);
