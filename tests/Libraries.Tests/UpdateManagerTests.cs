/*
 * Round-trips update packages. packAsync writes each item's text to a temporary file, packs the
 * files into a memory stream and rewinds it, and the tests then unpack that stream. Unpack takes
 * the IDs of packages already installed and returns the elements with the package ID. A listed ID
 * gives no elements, and a stream without the package header throws UnpackException.
 */
using UpdateLibrary;
using Xunit;

namespace Libraries.Tests;

public class UpdateManagerTests
{
    private static async Task<MemoryStream> packAsync(params (string name, EElementType type, string content)[] items)
    {
        var elements = new List<UpdateElement>();
        foreach (var (name, type, content) in items)
        {
            var path = Path.GetTempFileName();
            await File.WriteAllTextAsync(path, content);
            // Size is taken from the written file, so it matches the bytes that get packed.
            elements.Add(new UpdateElement { Name = name, Type = type, Size = new FileInfo(path).Length, Path = path });
        }

        var package = new MemoryStream();
        await UpdateManager.Pack(package, elements);
        package.Position = 0;
        return package;
    }

    [Fact]
    public async Task UnpackGivesBackEveryPackedElementWithItsContent()
    {
        using var package = await packAsync(("agent.deb", EElementType.DebianPackage, "debian bytes"),
            ("licence.json", EElementType.LicenseFile, "{\"licence\":1}"), ("image.tar", EElementType.DockerImage, ""));

        var (elements, packageId) = await UpdateManager.Unpack(package, [], CancellationToken.None);

        Assert.NotEqual(Guid.Empty, packageId);
        // Elements come back in packing order, each pointing at a file with the original content;
        // the empty image entry checks that a zero-length element survives.
        Assert.Equal([("agent.deb", EElementType.DebianPackage, "debian bytes"),
                ("licence.json", EElementType.LicenseFile, "{\"licence\":1}"), ("image.tar", EElementType.DockerImage, "")],
            elements.Select(e => (e.Name, e.Type, File.ReadAllText(e.Path))));
    }

    [Fact]
    public async Task AlreadyInstalledPackageIsSkipped()
    {
        using var package = await packAsync(("blob.bin", EElementType.Blob, "data"));
        var (_, packageId) = await UpdateManager.Unpack(package, [], CancellationToken.None);
        package.Position = 0;

        // The rewound stream is read again, now with its own ID listed as installed.
        var (elements, skippedId) = await UpdateManager.Unpack(package, [packageId], CancellationToken.None);

        Assert.Empty(elements);
        Assert.Equal(packageId, skippedId);
    }

    [Fact]
    public async Task StreamWithoutThePackageHeaderIsRefused()
    {
        using var stream = new MemoryStream("NotAnEldalinUnifiedProtectionPackage............"u8.ToArray());

        await Assert.ThrowsAsync<UnpackException>(() => UpdateManager.Unpack(stream, [], CancellationToken.None));
    }
}
