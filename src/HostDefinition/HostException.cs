/*
 * Exception type for host operations, with the standard constructors and the obsolete
 * serialization constructor.
 */
namespace HostDefinition;

public class HostException : Exception
{
    public HostException()
    {
    }

    public HostException(string? message = null) : base(message)
    {
    }

    /// <summary>
    /// A call with only a message binds to the one-argument constructor, because that one needs no
    /// default filled in.
    /// </summary>
    public HostException(string? message = null, Exception? innerException = null) : base(message, innerException)
    {
    }

    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code")]
    protected HostException(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
}
