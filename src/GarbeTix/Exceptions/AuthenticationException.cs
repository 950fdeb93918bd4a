namespace GarbeTix.Exceptions;

/// <summary>
/// Thrown when an identity provider refuses a login or registration.
/// </summary>
public class AuthenticationException : Exception
{
    public AuthenticationException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}
