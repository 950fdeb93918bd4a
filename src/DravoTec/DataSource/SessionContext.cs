/*
 * Keeps the login state for the UI as bindable properties and signs a user in, or registers them,
 * against the identity service. A background loop started by the constructor polls the service
 * while no one is logged in. Each poll lists the identity providers and which of them accept
 * registration, and posts the result to the UI thread, which keeps the provider list, the
 * registration flag and the busy flag current. LoginAsync takes the form fields and the selected
 * provider, gets a token, hands it to the client and reads the user details from the token's
 * payload. Once IsLoggedIn is set, the loop only idles.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Avalonia.Threading;
using ReactiveUI;
using CyriNor;
using CyriNor.DataObjects.Identity;

namespace DravoTec.DataSource;

public class SessionContext : ReactiveObject, IDisposable
{
    private bool _isLoggedIn;

    private bool _isPowerOffMenuVisible;

    private bool _isRegistrationAvailable;

    // Loggin controls sector
    private string _selectedProvider;
    private IEnumerable<string> _providers = [];

    private readonly EldalinUnifiedProtectionClient _apiClient;

    // Connection part
    private readonly CancellationToken _cancellationToken;

    // loggin
    private string _username = string.Empty;

    // info part;
    private string _name = string.Empty;
    private string _userId = string.Empty;

    public AppContext Parent { get; }

    public bool IsLoggedIn
    {
        get { return _isLoggedIn; }
        set { this.RaiseAndSetIfChanged(ref _isLoggedIn, value); }
    }

    public IEnumerable<string> Providers
    {
        get { return _providers; }
        set { this.RaiseAndSetIfChanged(ref _providers, value); }
    }

    public string SelectedProvider
    {
        get { return _selectedProvider; }
        set
        {
            // Registration availability is looked up by provider name in the list the monitor
            // fills. It is computed before the new value is stored. A null value is matched as an
            // empty string, which finds nothing and clears the flag.
            IsRegistrationAvailable = _providersWithRegistrationEnabled.Contains(value ?? string.Empty);
            this.RaiseAndSetIfChanged(ref _selectedProvider, value);
        }
    }

    public bool IsRegistrationAvailable
    {
        get { return _isRegistrationAvailable; }
        set { this.RaiseAndSetIfChanged(ref _isRegistrationAvailable, value); }
    }

    public string Username
    {
        get { return _username; }
        set { this.RaiseAndSetIfChanged(ref _username, value); }
    }

    public string Name
    {
        get { return _name; }
        set { this.RaiseAndSetIfChanged(ref _name, value); }
    }

    public string UserId
    {
        get { return _userId; }
        set { this.RaiseAndSetIfChanged(ref _userId, value); }
    }

    /// <summary>
    /// These plain properties raise no change notification; a successful login clears both.
    /// </summary>
    public string FormUsername { get; set; } = string.Empty;

    public string FormPassword { get; set; } = string.Empty;

    /// <summary>
    /// Holds the names of providers that reported open registration at the last poll. It is
    /// replaced as a whole on the UI thread and read by the SelectedProvider setter.
    /// </summary>
    private List<string> _providersWithRegistrationEnabled = new();

    // Actions
    private bool _isInAction = true;

    /// <summary>
    /// Starts true, so the form stays busy until a poll returns at least one provider.
    /// </summary>
    public bool IsInAction
    {
        get { return _isInAction; }
        set { this.RaiseAndSetIfChanged(ref _isInAction, value); }
    }

    private bool _hasLoginFailed;

    public bool HasLoginFailed
    {
        get { return _hasLoginFailed; }
        set { this.RaiseAndSetIfChanged(ref _hasLoginFailed, value); }
    }

    public bool IsPowerOffMenuVisible
    {
        get { return _isPowerOffMenuVisible; }
        set { this.RaiseAndSetIfChanged(ref _isPowerOffMenuVisible, value); }
    }

    // logIn
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    public async Task LoginAsync()
    {
        // With no provider selected, ManagementService is used. A name that is not an EIdProvider
        // member makes Enum.Parse throw before the try block, so that exception leaves the method
        // instead of setting HasLoginFailed.
        var provider = Enum.Parse<EIdProvider>(SelectedProvider ?? nameof(EIdProvider.ManagementService));

        try
        {
            // Registration is chosen from the server's answer at this press, so once the provider
            // has closed its registration (its first account exists) the same press signs in.
            IsRegistrationAvailable = await _apiClient.IsRegistrationAvailableAsync(provider, _cancellationToken);
            var tokenInfo = IsRegistrationAvailable
                ? await _apiClient.RegisterUserAsync(
                    new RegistrationRequest
                    {
                        Username = FormUsername,
                        Provider = provider,
                        Password = FormPassword
                    }, _cancellationToken)
                : await _apiClient.AuthenticateUserAsync(
                    new LoginRequest
                    {
                        Provider = provider,
                        Username = FormUsername,
                        Password = FormPassword
                    }, _cancellationToken);

            // The token is handed to the client first; the decoding below only fills the display
            // fields.
            await _apiClient.SetTokenAsync(
                tokenInfo.AccessToken,
                _cancellationToken);
            // A JWT has three dot-separated parts, and only the middle one, the payload, is
            // decoded. A token with any other part count skips decoding and still counts as a
            // login.
            var parts = tokenInfo.AccessToken.Split('.');
            if (parts.Length == 3)
            {
                // The payload is base64url, so '-' and '_' are mapped back to '+' and '/', and the
                // stripped '=' padding is restored to a multiple of four. For a 10-character
                // payload, 10 % 4 = 2 gives padding 2 and a length of 12. For 12 characters the
                // padding works out to 4, which means none is added.
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                var padding = 4 - (payload.Length % 4);
                if (padding != 4)
                {
                    payload = payload.PadRight(payload.Length + padding, '=');
                }

                // Claim values come back as JsonElement objects, and ToString on a string element
                // yields its text. A payload that is not valid base64 or JSON throws into the
                // catch below.
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(payload));
                var claims = JsonSerializer.Deserialize<Dictionary<string, object>>(json) ??
                             new Dictionary<string, object>();

                // Each claim is optional. A missing claim leaves its property at its previous
                // value.
                if (claims.TryGetValue(
                        "xup.eldalin.com/claims/userId", out var value))
                {
                    UserId = value.ToString() ?? string.Empty;
                }

                if (claims.TryGetValue(
                        "xup.eldalin.com/claims/username", out value))
                {
                    Username = value.ToString() ?? string.Empty;
                }

                if (claims.TryGetValue(
                        "xup.eldalin.com/claims/name", out value))
                {
                    Name = value.ToString() ?? string.Empty;
                }
            }

            IsLoggedIn = true;
            HasLoginFailed = false;
            // Credentials are cleared only on success, so a failed attempt leaves them in the form
            // for another try.
            FormUsername = "";
            FormPassword = "";
        }
        catch (Exception e)
        {
            IsLoggedIn = false;
            // Failures are logged at Info level, and the login form says so.
            HasLoginFailed = true;
            _logger.Info(e, e.Message);
        }
    }

    public SessionContext(EldalinUnifiedProtectionClient apiClient, AppContext appContext,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(apiClient);
        ArgumentNullException.ThrowIfNull(appContext);

        _apiClient = apiClient;
        _cancellationToken = cancellationToken;

        IsLoggedIn = false;
        Parent = appContext;

        // The loop runs on the thread pool for the life of the token. If the token is already
        // cancelled, the task never starts.
        _monitor = Task.Run(monitor, cancellationToken);
    }

    private Task _monitor;

    private async Task monitor()
    {
        while (!_cancellationToken.IsCancellationRequested)
        {
            // While a user is logged in, the loop makes no server calls and only checks again
            // every 5 seconds.
            if (_isLoggedIn)
            {
                await Task.Delay(5000, _cancellationToken);
                continue;
            }

            try
            {
                var providersArray = await _apiClient
                    .GetAvailableIdentityProvidersAsync();

                var providers = new ConcurrentDictionary<EIdProvider, bool>();
                // Providers are queried one at a time. If the server lists a provider twice,
                // TryAdd keeps the first entry. This ordering only sets the order of the queries,
                // because the dictionary keeps no order.
                foreach (var p in providersArray.OrderByDescending(v => v == EIdProvider.ManagementService))
                {
                    providers.TryAdd(p,
                        await _apiClient.IsRegistrationAvailableAsync(p));
                }

                _logger.Info("Providers: {0}",
                    providers.Select(v => v.Key.ToString()));

                _logger.Info("Providers with registration: {0}",
                    providers.Where(v => v.Value)
                        .Select(v => v.Key.ToString()));

                // Bound properties are changed only on the UI thread, so each poll's results are
                // posted there as one batch.
                Dispatcher.UIThread.Post(() =>
                {
                    _providersWithRegistrationEnabled = providers
                        .Where(v => v.Value)
                        .Select(v => v.Key.ToString()).ToList();

                    // The list is sorted again here because the dictionary's order is undefined.
                    // ManagementService comes first. The query is deferred, so it is evaluated
                    // each time Providers is read.
                    Providers = providers
                        .OrderByDescending(v => v.Key == EIdProvider.ManagementService)
                        .Select(v => v.Key.ToString());
                    // An existing choice is kept across polls. Only an empty selection takes the
                    // first provider, and that also refreshes IsRegistrationAvailable through the
                    // setter.
                    if (string.IsNullOrEmpty(SelectedProvider))
                    {
                        SelectedProvider = Providers.FirstOrDefault();
                    }

                    // An empty provider list leaves IsInAction unchanged, so the form stays busy
                    // until some provider appears.
                    if (!providers.IsEmpty)
                    {
                        IsInAction = false;
                    }
                });

                await Task.Delay(15000, _cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // A cancellation during a call or a delay ends the loop.
                break;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                // After any other error, the loop retries after 5 seconds instead of 15.
                await Task.Delay(5000, _cancellationToken);
            }
        }
    }

    public void Dispose()
    {
    }
}
