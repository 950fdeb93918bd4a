using System.Text.Json.Serialization;

namespace HostDefinition.Services;

/// <summary>
/// Serialized with a "$type" discriminator; only DockerContainer, tagged "docker", can be
/// deserialized.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(DockerContainer), typeDiscriminator: "docker")]
public interface IServiceProvider
{
    /// <summary>
    /// Validates configured number of internal properties.
    /// </summary>
    /// <returns>True if everything is okay.</returns>
    Task<bool> ValidateAsync();
}
