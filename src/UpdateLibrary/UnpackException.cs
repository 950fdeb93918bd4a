/*
 * Raised when an incoming package stream is malformed or ends too early.
 */
namespace UpdateLibrary;

public class UnpackException : Exception
{
    public UnpackException(string message) : base(message)
    {
    }
}
