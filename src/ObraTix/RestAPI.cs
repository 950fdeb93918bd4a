/*
 * Wraps one HttpClient around a fixed base URI to call a REST service: a readiness probe, a
 * registration flag, account info read with a bearer token, and account creation and login. Errors
 * are handled in two ways. The GET calls throw on a failing status or an empty body. The POST
 * calls go through a shared helper that turns any failure into null.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using ObraTix.DataObjects.RestApiObjects;

namespace ObraTix;

public class RestAPI : IDisposable
{
    private readonly Uri _baseUri;
    /// <summary>
    /// Owned by this instance and released in Dispose, so no call may run after disposal.
    /// </summary>
    private readonly HttpClient _client = new();

    public RestAPI(Uri baseUri)
    {
        _baseUri = baseUri;
    }

    public void Dispose()
    {
        _client.Dispose();
    }

    public async Task<bool> IsReadyAsync(CancellationToken cancellationToken = default)
    {
        // Only a 2xx status gives true; a network error is thrown rather than reported as false.
        var response = await _client.GetAsync(_baseUri, cancellationToken);
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> ShouldRegisterAsync(CancellationToken cancellationToken = default)
    {
        var url = new Uri(_baseUri, Endpoints.ShouldRegister);
        var response = await _client.GetAsync(url, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception("Failed to get registration status");
        }

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        // A body of literal JSON null deserializes to null and is turned into an exception here.
        var result = await JsonSerializer.DeserializeAsync<ShouldRegisterResponse>(stream, cancellationToken: cancellationToken)
            ?? throw new Exception("Failed to deserialize registration status");

        return result.ShouldRegister;
    }

    public async Task<AccountInfo> GetAccountInfoAsync(string accessToken, Guid id, CancellationToken cancellationToken = default)
    {
        var url = new Uri(_baseUri, string.Format(Endpoints.AccountInfo, id));

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // The token is set on this request alone, leaving the shared client's default headers
        // unchanged.
        request.Headers.Authorization = AuthenticationHeaderValue.Parse("Bearer " + accessToken);

        using var response = await _client.SendAsync(request, cancellationToken);
        // An error status fails like a failed call, before its body could pass as account info.
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        var accountInfo = await JsonSerializer.DeserializeAsync<AccountInfo>(stream, cancellationToken: cancellationToken);

        return accountInfo ?? throw new Exception("Failed to deserialize account info");
    }

    public async Task<(Guid userId, string accessToken)?> CreateAccountAsync(string username, string password, string language = "en-US")
    {
        return await accountCallAsync(Endpoints.RegisterAccount, new { Username = username, Password = password, Lang = language });
    }

    /// <summary>
    /// Posts the payload as UTF-8 JSON. A non-2xx status, a network error or an unreadable body all
    /// return null, so callers cannot tell these cases apart.
    /// </summary>
    private async Task<(Guid, string accessToken)?> accountCallAsync(string endpoint, object payload)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_baseUri, endpoint));
            request.Content = new StringContent(JsonSerializer.Serialize(payload), System.Text.Encoding.UTF8, "application/json");

            using var response = await _client.SendAsync(request);
            response.EnsureSuccessStatusCode();

            var authToken = await JsonSerializer.DeserializeAsync<AuthorizationToken>(await response.Content.ReadAsStreamAsync())
                ?? throw new Exception("Failed to deserialize authorization token");

            return (authToken.UserId, authToken.AccessToken);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public async Task<(Guid userId, string accessToken)?> LoginAsync(string username, string password)
    {
        // Login shares the helper's null-on-failure result, so rejected credentials and an
        // unreachable server look the same to the caller.
        return await accountCallAsync(Endpoints.LoginToAccount, new { Username = username, Password = password, CreateAccount = false, CreateAccountInDev = true });
    }
}
