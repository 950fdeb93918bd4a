/*
 * Carries a chosen working mode together with a test address as text.
 */
using CyriNor.DataObjects.System;

namespace CyriNor.DataObjects.System;

public class WorkingModeRequest
{
    public EWorkingMode Mode { get; set; }

    public string TestAddress { get; set; } = string.Empty;
}
