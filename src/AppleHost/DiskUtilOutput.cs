/*
 * Shapes for deserializing JSON command output: a list of whole-disk identifiers and a list of
 * APFS containers, bound by JSON property name.
 */
using System.Text.Json.Serialization;
using AppleHost.ApfsDiskObjects;
using AppleHost.Helpers;
using HostDefinition;
using HostDefinition.Cluster;
using HostDefinition.Storage;

namespace AppleHost;

internal class DiskUtilListOutput
{
    [JsonPropertyName("WholeDisks")]
    public List<string> WholeDisks { get; set; }
}

internal class ApfsContainerListOutput
{
    [JsonPropertyName("Containers")]
    public List<ApfsContainerObject> Containers { get; set; }
}
