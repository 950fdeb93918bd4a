namespace CyriNor
{
    using NLog;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.Json;
    using CyriNor.DataObjects.Identity;
    using CyriNor.DataObjects.Network;
    using CyriNor.DataObjects.Setup;
    using CyriNor.DataObjects.Shared;
    using CyriNor.DataObjects.Storage;
    using CyriNor.DataObjects.System;
    using CyriNor.DataObjects.Tape;
    using CyriNor.DataObjects.Task;
    using CyriNor.Helpers;

    /// <summary>
    /// Provides programmatic access to Eldalin UP node services.
    /// It exposes capabilities such as node status, network setup, storage and service configuration.
    /// </summary>
    public sealed class EldalinUnifiedProtectionClient : IDisposable
    {
        #region Constructor and variables

        /// <summary>
        /// This is kept alongside HttpClient.BaseAddress because sendAsync builds absolute URIs
        /// from it itself.
        /// </summary>
        private readonly Uri _baseUrl;
        /// <summary>
        /// A single HttpClient is shared by every call on this instance. Its default headers,
        /// including the bearer token, apply to all requests.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// This has a count of 1, so only one request or token change runs at a time on this
        /// client. Concurrent calls queue up instead of running in parallel.
        /// </summary>
        private readonly SemaphoreSlim _httpClientSemaphore = new(1, 1);

        /// <summary>
        /// The logger is static, so every client instance writes to the same class logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Initializes a new instance of the <see cref="EldalinUnifiedProtectionClient" /> class.
        /// </summary>
        /// <param name="baseUrl">
        /// The base URL of the XUP node, including scheme and optional port.
        /// Example: "http://10.0.0.1/" or "http://node.local:2261/".
        /// </param>
        public EldalinUnifiedProtectionClient(string baseUrl)
        {
            // Null, empty or whitespace-only input throws ArgumentException here, before the Uri
            // constructor sees it. A relative or malformed URL still throws UriFormatException on
            // the next line.
            ArgumentException.ThrowIfNullOrWhiteSpace(baseUrl);

            // Any path in baseUrl is effectively ignored for API calls. sendAsync combines it with
            // absolute paths starting with "/".
            _baseUrl = new Uri(baseUrl);

            // Configure default HTTP client
            _httpClient = new HttpClient
            {
                BaseAddress = _baseUrl, Timeout = TimeSpan.FromSeconds(10), DefaultRequestHeaders =
                {
                    UserAgent =
                    {
                        ProductInfoHeaderValue.Parse($"xup-sdk/{Constants.CyriNorVersion}"),
                    },
                },
            };
        }
        #endregion

        #region System services
        /// <summary>
        /// Sends a request to power off the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// <c>true</c> if the node was successfully requested to power off; otherwise an exception is thrown.
        /// </returns>
        public async Task<bool> PowerOffAsync(CancellationToken cancellationToken = default)
        {
            // A transport error or a timeout throws from sendAsync with the original error as its
            // cause. An unparseable body makes sendAsync return null, which surfaces here as the
            // generic exception.
            GenericResponse<Object> response = await this.sendAsync<Object>(
                HttpMethod.Post, @"/api/v1/cluster/poweroff",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // In the true branch IsSuccess is always true, so this method never returns false. A
            // failure is reported only by the exception.
            return (response != null && response.IsSuccess) ? response.IsSuccess :
                throw new Exception("Failed to power off node");

        }

        /// <summary>
        /// Sends a request to reboot the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// <c>true</c> if the node was successfully requested to reboot; otherwise an exception is thrown.
        /// </returns>
        public async Task<bool> RebootAsync(CancellationToken cancellationToken = default)
        {
            // Like PowerOffAsync, this uses POST for a state-changing action. The HTTP method must
            // match what the node's endpoint expects.
            GenericResponse<Object> response = await this.sendAsync<Object>(
                HttpMethod.Post, @"/api/v1/cluster/reboot",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // This returns true or throws, never false.
            return (response != null && response.IsSuccess) ? response.IsSuccess :
                throw new Exception("Failed to reboot node");
        }

        /// <summary>
        /// Determines whether the Eldalin UP node is operating in a Demilitarized Zone (DMZ).
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// <c>true</c> if the node is in DMZ mode; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> IsDemilitarizedZoneAsync(CancellationToken cancellationToken = default)
        {
            // Here false is a real answer, "not in DMZ", returned only when the call succeeded.
            // Any failure throws instead of yielding false.
            GenericResponse<bool> response = await this.sendAsync<bool>(
                HttpMethod.Get, @"/api/v1/cluster/is_dmz",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // bool is a value type, so Result cannot be null-checked. Whatever the success
            // response carries is returned.
            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to check if node is in demilitarized zone");
        }

        /// <summary>
        /// Checks whether all required service images are available on the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// <c>true</c> if all service images are available; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> AreImagesAvailableAsync(CancellationToken cancellationToken = default)
        {
            // As with the DMZ check, false means images are missing, not that the request failed.
            GenericResponse<bool> response = await this.sendAsync<bool>(
                HttpMethod.Get, @"/api/v1/cluster/are_images_available",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to check if all services images are available");
        }
        #endregion

        #region Identity services

        /// <summary>
        /// Retrieves a list of available identity providers on the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An enumerable collection of <see cref="EIdProvider"/> representing available providers.
        /// </returns>
        public async Task<IEnumerable<EIdProvider>> GetAvailableIdentityProvidersAsync(
            CancellationToken cancellationToken = default)
        {
            // The response is deserialized into IEnumerable<EIdProvider>, so each element must
            // match the enum's JSON representation under default serializer options.
            GenericResponse<IEnumerable<EIdProvider>> response = await this.sendAsync<IEnumerable<EIdProvider>>(
                HttpMethod.Get, @"/api/v1/identity/available",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // A successful response with no result gives an empty sequence. Callers can enumerate
            // without a null check.
            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<EIdProvider>() :
                throw new Exception("Failed to get available identity providers");
        }

        /// <summary>
        /// Checks if registration is available for a specific identity provider type.
        /// </summary>
        /// <param name="providerType">The identity provider type to check registration for.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// <c>true</c> if registration is available; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> IsRegistrationAvailableAsync(
            EIdProvider providerType, CancellationToken cancellationToken = default)
        {
            // The enum is interpolated with its ToString, so the path segment is the member name.
            // Renaming an enum member changes the URL.
            GenericResponse<bool> response = await this.sendAsync<bool>(
                HttpMethod.Get, $"/api/v1/identity/{providerType}/is_registration_available",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // This returns false only on a successful answer. Request or parse failures throw.
            return (response != null && response.IsSuccess) ? response.Result :
              throw new Exception("Failed to check if registration is available");
        }

        /// <summary>
        /// Authenticates a user against an identity provider of the node.
        /// </summary>
        /// <param name="request">
        /// The <see cref="LoginRequest"/> containing credentials or provider-specific login data.
        /// </param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>A <see cref="TokenInfo" /> containing accesz token and session cookie.</returns>
        public async Task<TokenInfo> AuthenticateUserAsync(LoginRequest request,
            CancellationToken cancellationToken = default)
        {
            // The request object is serialized with default JsonSerializer options. Its property
            // names on the wire come from its own attributes or declared names.
            GenericResponse<TokenInfo> response = await this.sendAsync<TokenInfo>(
                HttpMethod.Post, $"/api/v1/identity/login", request,
                    cancellationToken).ConfigureAwait(false);

            // The two exceptions are distinct. "broken response" means the node reported success
            // but sent no token. The other means the node rejected the call or its answer did not
            // parse; a call that could not be made throws from sendAsync instead.
            return (response != null && response.IsSuccess) ? response.Result ??
                throw new Exception("Failed to authenticate user (broken response)") :
                    throw new Exception("Failed to authenticate user");
        }

        /// <summary>
        /// Registers a new user on the Eldalin UP node.
        /// </summary>
        /// <param name="request">The <see cref="RegistrationRequest" /> containing the information about new user.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>A <see cref="TokenInfo" /> containing accesz token and session cookie.</returns>
        public async Task<TokenInfo> RegisterUserAsync(RegistrationRequest request,
            CancellationToken cancellationToken = default)
        {
            // Registration returns a token like login does. The caller still has to pass it to
            // SetTokenAsync for later requests to be authenticated.
            GenericResponse<TokenInfo> response = await this.sendAsync<TokenInfo>(
                HttpMethod.Post, $"/api/v1/identity/register", request,
                    cancellationToken).ConfigureAwait(false);

            // Success without a token is treated as a failure, so callers always get a non-null
            // TokenInfo.
            return (response != null && response.IsSuccess) ? response.Result ??
                throw new Exception("Failed to register user (broken response)") :
                    throw new Exception("Failed to register user");
        }
        #endregion

        #region Network services
        /// <summary>
        /// Retrieves the current network access status of the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An <see cref="ENetworkAccessStatus"/> representing the node's network accessibility.
        /// </returns>
        public async Task<ENetworkAccessStatus> GetNetworkStatusAsync(CancellationToken cancellationToken = default)
        {
            // An enum result is a value type. If the node sends a number outside the defined
            // members, it is returned as-is without validation.
            GenericResponse<ENetworkAccessStatus> response = await this.sendAsync<ENetworkAccessStatus>(
                HttpMethod.Get, @"/api/v1/network/status",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to get network status");
        }

        /// <summary>
        /// Retrieves a list of IP addresses assigned to the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An array of strings representing node's IP addresses.
        /// </returns>
        public async Task<String[]> GetIpAddressesAsync(CancellationToken cancellationToken = default)
        {
            // The addresses stay plain strings here. JsonIPSerializationConverter is not applied
            // in this call.
            GenericResponse<String[]> response = await this.sendAsync<String[]>(
                HttpMethod.Get, @"/api/v1/network/ips",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // Null becomes an empty array, so a node with no addresses and a node sending no
            // result look the same to callers.
            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<String>() :
                throw new Exception("Failed to get list of IP addresses of node");
        }

        /// <summary>
        /// Sets the test endpoint address used for connectivity checks in demilitarized zone.
        /// </summary>
        /// <param name="ipAddress">The IP address as string to set as the test endpoint.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The string representation of the test endpoint that was set.
        /// </returns>
        public async Task<String> SetTestEndpointAddressAsync(String ipAddress, CancellationToken cancellationToken = default)
        {
            GenericResponse<String> response = await this.sendAsync<String>(
                HttpMethod.Post, @"/api/v1/network/tester", ipAddress,
                    cancellationToken: cancellationToken).ConfigureAwait(false);

                // Both a null result and a failed call throw the same message, so the two cases
                // cannot be told apart by the exception.
                return (response != null && response.IsSuccess) ?
                   response.Result ?? throw new Exception("Failed to set test endpoint address") :
                        throw new Exception("Failed to set test endpoint address");
        }

        /// <summary>
        /// Retrieves a list of network adapters available on the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An enumerable collection of <see cref="NetworkAdapter"/>.
        /// </returns>
        public async Task<IEnumerable<NetworkAdapter>> ListNetworkDevicesAsync(CancellationToken cancellationToken = default)
        {
            // The whole adapter list is buffered in memory before deserialization, because
            // sendAsync reads the body as one string.
            GenericResponse<IEnumerable<NetworkAdapter>> response = await this.sendAsync<IEnumerable<NetworkAdapter>>(
                HttpMethod.Get, @"/api/v1/network/devices",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<NetworkAdapter>() :
                throw new Exception("Failed to get network devices");
        }

        /// <summary>
        /// Retrieves details of a specific network device.
        /// </summary>
        /// <param name="id">The unique identifier of the device.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="NetworkAdapter"/> representing the network device.
        /// </returns>
        public async Task<NetworkAdapter> GetNetworkDeviceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // The Guid is formatted in its default "D" form, for example
            // 00000000-0000-0000-0000-000000000000, inside the path.
            GenericResponse<NetworkAdapter> response = await this.sendAsync< NetworkAdapter>(
                HttpMethod.Get, $"/api/v1/network/device/{id}",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to get network device");
        }

        /// <summary>
        /// Updates the configuration of a network device.
        /// </summary>
        /// <param name="adapter">The <see cref="NetworkAdapter"/> object containing updated settings.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The updated <see cref="NetworkAdapter"/>.
        /// </returns>
        public async Task<NetworkAdapter> UpdateNetworkDeviceAsync(NetworkAdapter adapter,
            CancellationToken cancellationToken = default)
        {
            // The path id comes from adapter.Id, so the adapter must carry the id of the device to
            // update. A null adapter throws NullReferenceException before any request is sent.
            GenericResponse<NetworkAdapter> response = await this.sendAsync<NetworkAdapter>(
                HttpMethod.Put, $"/api/v1/network/device/{adapter.Id}", adapter,
                    cancellationToken).ConfigureAwait(false);

            // The body sent is the full adapter object, so every serialized property is sent, not
            // only the changed ones.
            return (response != null && response.IsSuccess) ? response.Result ??
                throw new Exception("Failed to update network device") :
                    throw new Exception("Failed to update network device");
        }

        /// <summary>
        /// Commits pending network changes to make them permanent.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>The result returned by the node.</returns>
        public async Task<Object> CommitNetworkChangesAsync(CancellationToken cancellationToken = default)
        {
            // This POST carries no body. With data null, sendAsync sets no Content.
            GenericResponse<Object> response = await this.sendAsync<Object>(
                HttpMethod.Post, @"/api/v1/network/commit",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // The result is an untyped Object. With System.Text.Json it is typically a
            // JsonElement, so callers must inspect it themselves.
            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to commit network changes");
        }

        /// <summary>
        /// Rolls back pending network changes, restoring previous configuration.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>The result returned by the node.</returns>
        public async Task<Object> RollbackNetworkChangesAsync(CancellationToken cancellationToken = default)
        {
            // Rollback, commit and save are separate endpoints. This client does not track which
            // changes are pending.
            GenericResponse<Object> response = await this.sendAsync<Object>(
                HttpMethod.Post, @"/api/v1/network/rollback",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to rollback network changes");
        }

        /// <summary>
        /// Saves pending network changes without committing them.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>The result returned by the node.</returns>
        public async Task<Object> SaveNetworkChangesAsync(CancellationToken cancellationToken = default)
        {
            // This saves without committing. CommitNetworkChangesAsync is a separate call.
            GenericResponse<Object> response = await this.sendAsync<Object>(
                HttpMethod.Post, @"/api/v1/network/save",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to save network changes");
        }
        #endregion

        #region Setup services
        /// <summary>
        /// Sets up storage configuration on the Eldalin UP node.
        /// </summary>
        /// <param name="request">The <see cref="StorageSetupRequest"/> containing storage configuration.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The identifier of the storage pool created during setup.
        /// </returns>
        public async Task<Guid> SetupStorageAsync(StorageSetupRequest request,
            CancellationToken cancellationToken = default)
        {
            // A Guid result cannot be null-checked. A success response without a usable id can
            // still yield Guid.Empty, which callers should check.
            GenericResponse<Guid> response = await this.sendAsync<Guid>(
                HttpMethod.Post, @"/api/v1/setup/storage", request,
                    cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to setup storage");
        }

        /// <summary>
        /// Sets the working mode of the Eldalin UP node.
        /// </summary>
        /// <param name="mode">The working mode as <see cref="EWorkingMode"/> to set.</param>
        /// <param name="testAddress">The test address to verify the mode setup.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// True if the working mode was successfully set; otherwise an exception is thrown.
        /// </returns>
        public async Task<bool> SetWorkingModeAsync(EWorkingMode mode, String? testAddress,
            CancellationToken cancellationToken = default)
        {
            // The response is typed as EWorkingMode, but only IsSuccess is used. The mode echoed
            // back by the node is discarded.
            GenericResponse<EWorkingMode> response = await this.sendAsync<EWorkingMode>(
                HttpMethod.Post, @"/api/v1/setup/mode", data: new WorkingModeRequest { Mode = mode, TestAddress = testAddress },
                    cancellationToken).ConfigureAwait(false);

            // This returns true or throws, never false.
            return (response != null && response.IsSuccess) ? response.IsSuccess :
                throw new Exception("Failed to set working mode");
        }

        /// <summary>
        /// Gets working mode of the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The currently set operating mode as an <see cref="EWorkingMode"/> value.
        /// </returns>
        public async Task<EWorkingMode> GetWorkingModeAsync(
            CancellationToken cancellationToken = default)
        {
            // This uses the same path as SetWorkingModeAsync. The HTTP method alone selects read
            // or write.
            GenericResponse<EWorkingMode> response = await this.sendAsync<EWorkingMode>(
                HttpMethod.Get, @"/api/v1/setup/mode",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to get working mode");
        }

        /// <summary>
        /// Sets up services on the Eldalin UP node.
        /// </summary>
        /// <param name="request">The <see cref="ServiceSetupRequest" /> containing service configuration.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The identifier of the cluster created during service setup.
        /// </returns>
        public async Task<Guid> SetupServicesAsync(ServiceSetupRequest request,
            CancellationToken cancellationToken = default)
        {
            // As with SetupStorageAsync, a Guid.Empty result is not rejected here.
            GenericResponse<Guid> response = await this.sendAsync<Guid>(
                HttpMethod.Post, @"/api/v1/setup/services", request,
                    cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to setup services");
        }

        /// <summary>
        /// Finalizes the node setup and completes the initialization process.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The identifier of the finalized service as a <see cref="Guid" />.
        /// </returns>
        public async Task<Guid> FinalizeSetupAsync(CancellationToken cancellationToken = default)
        {
            // Finalize sends no body. Whatever state it needs must already exist on the node from
            // the earlier setup calls.
            GenericResponse<Guid> response = await this.sendAsync<Guid>(
                HttpMethod.Post, @"/api/v1/setup/finalize",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to finalize setup");
        }

        /// <summary>
        /// Gets the current status of the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An <see cref="ENodeStatus"/> representing the node's setup status.
        /// </returns>
        public async Task<ENodeStatus> GetNodeStatusAsync(CancellationToken cancellationToken = default)
        {
            // The enum value is returned unchecked. An unknown numeric value from the node passes
            // through.
            GenericResponse<ENodeStatus> response = await this.sendAsync<ENodeStatus>(
                HttpMethod.Get, @"/api/v1/setup/status",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to get node status");
        }
        #endregion

        #region Storage services
        /// <summary>
        /// Retrieves list of physical drives attached to the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An enumerable collection of <see cref="StorageDevice"/>s.
        /// </returns>
        public async Task<IEnumerable<StorageDevice>> ListPhysicalDisksAsync(CancellationToken cancellationToken = default)
        {
            // Null becomes an empty sequence, so an empty list does not prove the node reported no
            // disks.
            GenericResponse<IEnumerable<StorageDevice>> response = await this.sendAsync<IEnumerable<StorageDevice>>(
                HttpMethod.Get, @"/api/v1/storage/devices",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<StorageDevice>() :
                throw new Exception("Failed to get physical disks");
        }

        /// <summary>
        /// Retrieves list of virtual disk groups available on the Eldalin UP node.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An enumerable collection of <see cref="VolumeGroup"/>.
        /// </returns>
        public async Task<IEnumerable<VolumeGroup>> ListVirtualDiskGroupsAsync(CancellationToken cancellationToken = default)
        {
            // An empty sequence is returned when the node sends no result.
            GenericResponse<IEnumerable<VolumeGroup>> response = await this.sendAsync<IEnumerable<VolumeGroup>>(
                HttpMethod.Get, @"/api/v1/storage/groups",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<VolumeGroup>() :
                throw new Exception("Failed to get virtual disk groups");
        }

        /// <summary>
        /// Retrieves list of virtual disks within a specific group on the Eldalin UP node.
        /// </summary>
        /// <param name="id">The unique identifier of the virtual disk group.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An enumerable collection of <see cref="Volume"/> within the group.
        /// </returns>
        public async Task<IEnumerable<Volume>> ListVirtualDisksAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // The group id goes into the path. An unknown id shows up as whatever failure the node
            // reports, ending in the exception below.
            GenericResponse<IEnumerable<Volume>> response = await this.sendAsync<IEnumerable<Volume>>(
                HttpMethod.Get, $"/api/v1/storage/groups/{id}/volumes",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<Volume>() :
                throw new Exception($"Failed to get virtual disks in group {id}");
        }

        /// <summary>
        /// Gets detailed information about a specific virtual disk (volume) within a group
        /// on the Eldalin UP node.
        /// </summary>
        /// <param name="id">The unique identifier of the virtual disk group (<see cref="VolumeGroup" />).</param>
        /// <param name="name">The name of the <see cref="Volume" /> within specified group.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>A <see cref="VolumeExtended" /> contaning detailed information about the volume.</returns>
        public async Task<VolumeExtended> GetVolumeAsync(Guid id, String name, CancellationToken cancellationToken = default)
        {
            // The volume name is interpolated into the path as given, without encoding by this
            // code.
            GenericResponse<VolumeExtended> response = await this.sendAsync<VolumeExtended>(
            HttpMethod.Get, $"/api/v1/storage/groups/{id}/volumes/{name}",
            cancellationToken: cancellationToken).ConfigureAwait(false);

            // A null result and a failed call produce the same message.
            return ((response != null) && response.IsSuccess) ? response.Result ??
                throw new Exception($"Failed to get virtual disk {name} in group {id}") :
                    throw new Exception($"Failed to get virtual disk {name} in group {id}");
        }

        /// <summary>
        /// Creates a new virtual disk group on the specified Eldalin UP node.
        /// </summary>
        /// <param name="request">
        /// The <see cref="CreateVolumeGroup"/> request containing metadata and configuration
        /// parameters for the new virtual group.
        /// </param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="VolumeGroup"/> object representing the newly created group.
        /// </returns>
        public async Task<VolumeGroup> CreateVirtualDiskGroupAsync(CreateVolumeGroup request,
            CancellationToken cancellationToken = default)
        {
            // A success response without a group body is treated as a failure.
            GenericResponse<VolumeGroup> response = await this.sendAsync<VolumeGroup>(
                HttpMethod.Post, $"/api/v1/storage/groups", request,
                    cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ??
                throw new Exception("Failed to create virtual disk group") :
                    throw new Exception("Failed to create virtual disk group");
        }

        /// <summary>
        /// Creates a new virtual disk within an existing group on the Eldalin UP node.
        /// </summary>
        /// <param name="id">The unique identifier of the virtual group to which the disk will be added.</param>
        /// <param name="request">
        /// The <see cref="CreateVolumeRequest" /> request containing metadata and configuration
        /// parameters for the new virtual disk.
        /// </param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Guid"/> value that represents the unique identifier of the newly created virtual disk.
        /// </returns>
        public async Task<Guid> CreateVirtualDiskAsync(Guid id, CreateVolumeRequest request,
            CancellationToken cancellationToken = default)
        {
            // The returned Guid is not checked for Guid.Empty.
            GenericResponse<Guid> response = await this.sendAsync<Guid>(
                HttpMethod.Post, $"/api/v1/storage/groups/{id}/volumes", request,
                    cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception($"Failed to create virtual disk in group {id}");
        }
        #endregion

        #region Tape services
        /// <summary>
        /// Retrieves the current tape library state.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An <see cref="ETapeFilesystemState"/> representing the current state of the library.
        /// </returns>
        public async Task<ETapeFilesystemState> GetLibraryStateAsync(
            CancellationToken cancellationToken = default)
        {
            // This uses GET on /tape/status, while load and unload use POST.
            GenericResponse<ETapeFilesystemState> response = await this.sendAsync<ETapeFilesystemState>(
                HttpMethod.Get, @"/api/v1/tape/status",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to get library state");
        }

        /// <summary>
        /// Requests loading of the tape library.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The current state of the tape library after the load request, expressed as
        /// a <see cref="ETapeFilesystemState"/>.
        /// </returns>
        public async Task<ETapeFilesystemState> LoadLibraryAsync(
            CancellationToken cancellationToken = default)
        {
            // The returned state is whatever the node reports right after the request. It may not
            // be the final loaded state.
            GenericResponse<ETapeFilesystemState> response = await this.sendAsync<ETapeFilesystemState>(
                HttpMethod.Post, @"/api/v1/tape/load",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to load library");
        }

        /// <summary>
        /// Requests unloading of the tape library.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// The current state of the tape library after the unload request, expressed as
        /// a <see cref="ETapeFilesystemState"/> value.
        /// </returns>
        public async Task<ETapeFilesystemState> UnloadLibraryAsync(
            CancellationToken cancellationToken = default)
        {
            // As with load, the state returned may still be changing.
            GenericResponse<ETapeFilesystemState> response = await this.sendAsync<ETapeFilesystemState>(
                HttpMethod.Post, @"/api/v1/tape/unload",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result :
                throw new Exception("Failed to unload library");
        }
        #endregion

        #region Task services
        /// <summary>
        /// Retrieves a summary of all system tasks.
        /// </summary>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// An enumerable of <see cref="TaskSummary"/> objects containing basic task information.
        /// </returns>
        public async Task<IEnumerable<TaskSummary>> GetTasksAsync(CancellationToken cancellationToken = default)
        {
            // This returns summaries only. GetTaskDetailsAsync is needed for the running and
            // completed flags.
            GenericResponse<IEnumerable<TaskSummary>> response = await this.sendAsync<IEnumerable<TaskSummary>>(
                HttpMethod.Get, @"/api/v1/task",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ?? Array.Empty<TaskSummary>() :
                throw new Exception("Failed to get tasks");
        }

        /// <summary>
        /// Retrieves detailed information about a specific task.
        /// </summary>
        /// <param name="id">The unique task identifier.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="TaskDetails"/> object containing detailed information about the task.
        /// </returns>
        public async Task<TaskDetails> GetTaskDetailsAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // A null result throws, so callers polling a task always get an instance or an
            // exception.
            GenericResponse<TaskDetails> response = await this.sendAsync<TaskDetails>(
                HttpMethod.Get, $"/api/v1/task/{id}",
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            return (response != null && response.IsSuccess) ? response.Result ??
                throw new Exception("Failed to get task details") :
                    throw new Exception("Failed to get task details");
        }
        #endregion

        /// <summary>
        /// Sets the authentication token used for subsequent API requests.
        /// </summary>
        /// <param name="token">The JWT access token obtained during authentication.</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        public async Task SetTokenAsync(String token, CancellationToken cancellationToken = default)
        {
            // Taking the semaphore makes the header change wait for any in-flight request. No
            // request ever sends with a half-replaced Authorization header. Cancellation here
            // throws OperationCanceledException before anything changes.
            await this._httpClientSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // The token is attached as "Bearer <token>" to every later request from this
                // client, until it is replaced.
                this._httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                    scheme: "Bearer", parameter: token);
            }
            finally
            {
                // Release is in finally so a failure while building the header cannot leave the
                // semaphore held and block every later call.
                this._httpClientSemaphore.Release();
            }
        }

        /// <summary>
        /// Disposes of the client and releases unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, any call fails with ObjectDisposedException from the semaphore or the
            // client.
            this._httpClient.Dispose();
            // Disposing while a call is still running can make that call's Release throw.
            this._httpClientSemaphore.Dispose();
        }

        /// <summary>
        /// Sends an HTTP request to the specified path with the given method, data, and cancellation token.
        /// </summary>
        /// <typeparam name="T">The type of the result expected from the response.</typeparam>
        /// <param name="method">The HTTP method to use (GET, PUT, POST, etc.).</param>
        /// <param name="path">The path to send the request to.</param>
        /// <param name="data">The data to send with the request (optional).</param>
        /// <param name="cancellationToken">
        /// The <see cref="CancellationToken"/> used to cancel the operation.
        /// </param>
        /// <returns>A generic response containing the result.</returns>
        private async Task<GenericResponse<T>?> sendAsync<T>(HttpMethod method, String path,
            Object? data = null, CancellationToken cancellationToken = default)
        {
            Uri apiPath = new Uri(_baseUrl, path);

            using HttpRequestMessage request = new(method, apiPath);

            // Without data, no Content is set, so body-less POSTs send an empty request.
            if (data != null)
            {
                // This uses default serializer options, which are not the ones used for reading
                // below, though both are defaults. The Content-Type is application/json with
                // UTF-8.
                request.Content = new StringContent(JsonSerializer.Serialize(data),
                    Encoding.UTF8, "application/json");
            }

            // The wait is outside the try. Cancellation while queued throws
            // OperationCanceledException to the caller, as does cancellation after this point.
            await this._httpClientSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            // Everything from here on is guarded, so the semaphore is always released once
            // acquired.
            try
            {
                using HttpResponseMessage response = await this._httpClient.SendAsync(request,
                    cancellationToken).ConfigureAwait(false);

                // The whole body is read as a string even on error status codes, so the node's
                // error payload can still be parsed and logged.
                String responseContent = await response.Content.ReadAsStringAsync(
                    cancellationToken).ConfigureAwait(false);

                // This stays null when the body is not valid JSON for GenericResponse<T>, for
                // example an HTML error page.
                GenericResponse<T>? result = null;

                try
                {
                    // Parsing runs before the status check, so error responses are still parsed
                    // and their IsSuccess decides the outcome for callers.
                    result = JsonSerializer.Deserialize<GenericResponse<T>>(responseContent);
                }
                catch (Exception ex)
                {
                    // The exception is logged with the raw body. Callers then see null and throw
                    // their generic error.
                    _logger.Error(ex, "Failed to deserialize response from {0}: {1}", request.RequestUri,
                        responseContent);
                }

                // A non-2xx status is only logged. The parsed result is still returned, so callers
                // rely on IsSuccess rather than the HTTP status.
                if (response.IsSuccessStatusCode == false)
                {
                    // Placeholders are numbered out of order on purpose: {0} is the node's error
                    // text, {1} the status code, {2} the URI.
                    _logger.Error("Failed to send request ({1} {2}): {0}",
                        result?.Error, response.StatusCode, request.RequestUri);
                }

                // This may be null when parsing failed. Every caller treats null as failure.
                return result;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The caller's own cancellation reaches the caller as cancellation.
                throw;
            }
            catch (Exception ex)
            {
                // This catches transport errors and the 10-second timeout. Both are thrown on with
                // the original exception as the cause; a timeout is not passed on as cancellation.
                _logger.Error("Unable to submit request to {0} {1}", request.RequestUri, ex.Message);

                throw new HttpRequestException($"Unable to submit request to {request.RequestUri}", ex);
            }
            finally
            {
                // The semaphore is released on every path, including errors and cancellation after
                // acquisition.
                this._httpClientSemaphore.Release();
            }
        }

    }
}
