/*
 * Kind of service backend; Service.ValidateAsync accepts only Container.
 */
namespace HostDefinition.Services;

public enum EServiceProviderType
{
    Unknown,

    Container,

    VirtualMachine,
}
