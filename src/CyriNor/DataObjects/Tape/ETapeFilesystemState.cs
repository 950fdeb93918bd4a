/*
 * Tape filesystem states, numbered in groups: loaded states in the tens, unloaded ones in the
 * twenties.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Tape;

public enum ETapeFilesystemState
{
    Unknown = 0,
    NotConfigured = 1,
    Loaded = 10,
    Loading = 11,
    Unloaded = 20,
    Unloading = 21
}
