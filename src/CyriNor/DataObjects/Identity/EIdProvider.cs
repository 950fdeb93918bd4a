/*
 * Identity providers: Internal at 0, the value an unset field reads as.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Identity;

public enum EIdProvider
{
    Internal = 0,
    ManagementService = 1
}
