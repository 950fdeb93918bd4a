/*
 * Element kinds; numbering starts at one because a zero type ends a package.
 */
namespace UpdateLibrary;

public enum EElementType
{
    Blob = 0x0001,
    DockerImage = 0x0002,
    LicenseFile = 0x0003,
    DebianPackage = 0x0004
}
