/*
 * Working modes; NotSet at 0 is the value before any choice.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.System;

public enum EWorkingMode
{
    NotSet = 0,
    Classic = 1,
    DMZ = 2
}
