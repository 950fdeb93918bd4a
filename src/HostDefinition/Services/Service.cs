/*
 * A named service whose Configuration must match its Type. ValidateAsync throws on any problem and
 * has no result of its own.
 */
namespace HostDefinition.Services;

public class Service
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public EServiceProviderType Type { get; set; }

    public IServiceProvider Configuration { get; init; } = null!;

    public async Task ValidateAsync()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(Name);
        ArgumentNullException.ThrowIfNull(Configuration);

        switch (Type)
        {
            case EServiceProviderType.Container:
            {
                // Also rejects a service whose Type is Container but whose Configuration is not a
                // DockerContainer.
                if (Configuration is not DockerContainer container ||
                    !await container.ValidateAsync())
                {
                    throw new ArgumentException("Invalid container configuration.");
                }

                break;
            }
            // Unknown and VirtualMachine are rejected like undefined values, so only Container
            // services pass validation.
            case EServiceProviderType.Unknown:
            case EServiceProviderType.VirtualMachine:
                throw new ArgumentOutOfRangeException();
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
