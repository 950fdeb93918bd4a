namespace GarbeTix.Exceptions;

/// <summary>
/// Thrown when no identity provider is registered for the requested provider type.
/// </summary>
public class ProviderNotFoundException : Exception
{
    public ProviderNotFoundException(string message) : base(message)
    {
    }
}
