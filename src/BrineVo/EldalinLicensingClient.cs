/*
 * Wraps calls to a licensing service. Each public method checks its arguments, then passes an HTTP
 * method, a relative endpoint, an optional body and an optional bearer token to sendAsync.
 * sendAsync builds the request, sends it through the one HttpClient and parses the JSON reply into
 * a GenericResponse.
 */
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text;
using System.Text.Json;
using NLog;
using UpdateLibrary;
using GallaVio.DataTransferObjects;

namespace BrineVo;

public class EldalinLicensingClient : IDisposable
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly Uri _baseUrl;
    private readonly HttpClient _httpClient;
    private readonly HttpClientHandler _handler;

    public EldalinLicensingClient(string baseUrl)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(baseUrl);

        _baseUrl = new Uri(baseUrl);

        // Accepts a server certificate only when the platform's check reported no policy errors.
        _handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback =
                (httpRequestMessage, cert, certChain, policyErrors) => { return policyErrors == SslPolicyErrors.None; }
        };

        // Every request times out after ten seconds and carries the fixed user agent header.
        _httpClient = new HttpClient(_handler)
        {
            BaseAddress = _baseUrl,
            Timeout = TimeSpan.FromSeconds(10),
            DefaultRequestHeaders = { UserAgent = { ProductInfoHeaderValue.Parse($"xcl-sdk/1.0") } }
        };
    }

    /// <summary>
    /// Disposes the client before the handler it was built on.
    /// </summary>
    public void Dispose()
    {
        _httpClient.Dispose();
        _handler.Dispose();
    }

    public async Task<GenericResponse<AuthInfoWithLicenceIdDTO>> GetAccessTokenByLicensingKeyAsync(
        LicenceActivationKeyDTO arguments)
    {
        ArgumentNullException.ThrowIfNull(arguments);
        ArgumentException.ThrowIfNullOrWhiteSpace(arguments.ActivationKey);

        return await
            sendAsync<AuthInfoWithLicenceIdDTO>(HttpMethod.Post, "api/token/activate_by_key", arguments);
    }

    public async Task<GenericResponse<LicencePackageDtoV2>> GetLicensePackageAsync(Guid id, AuthTokensDTO tokens)
    {
        // An empty id is rejected before any request is made.
        ArgumentOutOfRangeException.ThrowIfEqual(Guid.Empty, id);

        return await
            sendAsync<LicencePackageDtoV2>(HttpMethod.Get, $"api/v2/accounts/packages/{id}", accessToken: tokens.AccessToken);
    }

    public async Task<GenericResponse<CloudAccountInfoDTO>> GetCloudAccountInfoAsync(AuthTokensDTO tokens)
    {
        return await sendAsync<CloudAccountInfoDTO>(HttpMethod.Get, "api/v2/accounts", accessToken: tokens.AccessToken);
    }

    public async Task<GenericResponse<Guid>> ImportLicensePackageAsync(CompressedLicenseFormat arguments)
    {
        return await sendAsync<Guid>(HttpMethod.Post, "api/v2/system/import_license_package", arguments);
    }

    private async Task<GenericResponse<T>> sendAsync<T>(HttpMethod method, string endpoint, object? data = null,
        string? accessToken = null)
    {
        // Endpoints resolve relative to the base address. For a base path of /svc with no trailing
        // slash, api/v2/accounts becomes /api/v2/accounts, because the last segment is replaced. A
        // base path of /svc/ gives /svc/api/v2/accounts.
        var uri = new Uri(_baseUrl, endpoint);

        using var request = new HttpRequestMessage(method, uri);

        if (!string.IsNullOrWhiteSpace(accessToken))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        // Only calls given a body send JSON content; the GET calls here pass none.
        if (data != null)
            request.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");

        _logger.Debug($"Sending request to {uri} with method {method}");

        using var response = await _httpClient.SendAsync(request);

        var responseContentData = await response.Content.ReadAsStringAsync();

        _logger.Debug($"Response from {uri}: {responseContentData.Length} characters");

        // The HTTP status code is never checked, so any body is parsed as a GenericResponse. A
        // body of JSON null raises an exception.
        var result = JsonSerializer.Deserialize<GenericResponse<T>>(responseContentData) ??
                     throw new Exception("Failed to deserialize response");

        return result;
    }
}
