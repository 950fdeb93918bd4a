namespace LinuxHost;

/// <summary>
/// Loads update packages onto the node.
/// </summary>
public class UpdateLoader
{
    private readonly LinuxNode _node;

    public UpdateLoader(LinuxNode node)
    {
        _node = node;
    }
}
