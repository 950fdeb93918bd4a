/*
 * Device platforms with explicit numbers, where Android 4 and IOS 5 form the default mobile
 * platform set.
 */
namespace GallaVio.Shared
{
    public enum EDevicePlatform
    {
        Unknown = 0,
        Windows = 1,
        Linux = 2,
        OSX = 3,
        Android = 4,
        IOS = 5
    }
}
