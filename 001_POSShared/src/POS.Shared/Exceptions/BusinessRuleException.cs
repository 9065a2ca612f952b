namespace POS.Shared.Exceptions;

/// <summary>
/// Domain rule violation: stock insufficient, invalid state transition, etc.
/// </summary>
public class BusinessRuleException : Exception
{
    public string? Title { get; }

    public BusinessRuleException(string message, string? title = null) : base(message)
    {
        Title = title;
    }
}
