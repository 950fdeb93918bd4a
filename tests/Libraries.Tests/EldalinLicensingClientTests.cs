/*
 * Checks that the licensing client turns each refused call into an unsuccessful GenericResponse,
 * for four endpoints. The fixture starts a Python stub that refuses every request, reads the port
 * it prints and shares that one server across the class; Dispose kills it.
 */
using System.Diagnostics;
using BrineVo;
using GallaVio.DataTransferObjects;
using UpdateLibrary;
using Xunit;

namespace Libraries.Tests;

// Starts the licensing server's stand-in (stubs/licensing-server.py), which refuses every request.
public sealed class LicensingServerFixture : IDisposable
{
    private readonly Process _server;

    public string BaseUrl { get; }

    public LicensingServerFixture()
    {
        // Climbs from the build output to the first ancestor that has a stubs directory.
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            root = root.Parent!;
        // Standard output is redirected because the stub's first printed line is used as the port.
        _server = Process.Start(new ProcessStartInfo("python3", [Path.Combine(root.FullName, "stubs", "licensing-server.py"), "0"])
            { RedirectStandardOutput = true })!;
        // ReadLine blocks until the stub has printed its port, so BaseUrl is only set once the
        // server has answered on stdout.
        BaseUrl = $"http://127.0.0.1:{_server.StandardOutput.ReadLine()}/";
    }

    public void Dispose()
    {
        _server.Kill();
        _server.Dispose();
    }
}

public class EldalinLicensingClientTests(LicensingServerFixture server) : IClassFixture<LicensingServerFixture>
{
    [Fact]
    public async Task EveryCallReturnsTheServersRefusal()
    {
        using var client = new EldalinLicensingClient(server.BaseUrl);
        var tokens = new AuthTokensDTO { AccessToken = "access-token" };
        var packageId = Guid.NewGuid();

        GenericResponse[] responses =
        [
            await client.GetAccessTokenByLicensingKeyAsync(new LicenceActivationKeyDTO { ActivationKey = "AAAA-BBBB" }),
            await client.GetLicensePackageAsync(packageId, tokens),
            await client.GetCloudAccountInfoAsync(tokens),
            await client.ImportLicensePackageAsync(new CompressedLicenseFormat
                { Account = new CloudAccountInfoDTO(), LicensePackage = new LicencePackageDtoV2(), ActivationKey = "AAAA-BBBB" })
        ];

        Assert.All(responses, r => Assert.False(r.IsSuccess));
        // Each expected error names the HTTP method and path of the call, with the random package
        // ID in the package path, and the order matches the calls above.
        Assert.Equal(["Licence refused: POST api/token/activate_by_key", $"Licence refused: GET api/v2/accounts/packages/{packageId}",
            "Licence refused: GET api/v2/accounts", "Licence refused: POST api/v2/system/import_license_package"],
            responses.Select(r => r.Error));
    }
}
