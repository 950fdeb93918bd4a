/*
 * Bit flags for regions that combine with OR; for example, EldalinOneEmea | GitProtectEmea gives
 * 33.
 */
using System;

namespace GallaVio.DataTransferObjects.Enums
{
    [Flags]
    public enum ERegion
    {
        /// <summary>
        /// Because Untrusted is zero, HasFlag(Untrusted) returns true for every value, so it cannot
        /// be tested as a bit.
        /// </summary>
        Untrusted = 0,

        EldalinOneEmea = 1,

        EldalinOneAmerica = 2,

        EldalinOneAsia = 4,

        GitProtectEmea = 32,

        GitProtectAmerica = 64,

        GitProtectAsia = 128,

        Testing = 8192,

        Presentation = 16384,

        Development = 32768,

        SystemNotifications = 262144,
    }
}
