/*
 * Calls named server functions over a SignalR hub as request/reply exchanges. emit tags each
 * request with a fresh exchange id, registers it in a shared dictionary, sends it through
 * "ReceiveRequest" and waits for the raw reply text. The reply comes back in one of two ways:
 * inline on "ReceiveResponse", or announced on "ReceiveData" and then pulled as a stream of base64
 * chunks. Either way, a handler matches the exchange id and completes the waiting call, and emit
 * deserializes the text. The public functions build argument objects and mostly loop page by page
 * over emit. The reply handlers are attached only in ConnectAsync, so it has to run before any
 * function call.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;
using NLog;
using ObraTix.DataObjects;
using ObraTix.DataObjects.SignalR;

namespace ObraTix;

/// <summary>
/// Owns one hub connection for its whole life. Disposing it stops the connection first and then
/// releases it.
/// </summary>
public class SignalAPI : IAsyncDisposable
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The hub address is resolved relative to the base URI with the usual Uri rules. If the base
    /// path has no trailing slash, its last segment is replaced rather than extended.
    /// </summary>
    private readonly Uri _baseUri;
    private readonly HubConnection _client;
    /// <summary>
    /// Holds the calls that are still waiting for a reply, keyed by exchange id. emit and both
    /// reply handlers can run at the same time, so every access locks on this dictionary.
    /// </summary>
    private readonly Dictionary<Guid, ApiCallResult> _exchanges = [];

    /// <summary>
    /// Only builds the connection and does not start it. The access token is captured once, so
    /// every negotiation on this instance sends the same token, including an empty one.
    /// </summary>
    public SignalAPI(Uri baseUri, string accessToken="")
    {
        _baseUri = new(baseUri, Endpoints.PanelHub);
        _logger.Info($"{_baseUri}");

        _client = new HubConnectionBuilder()
            .WithUrl(_baseUri, options =>
            {
                options.AccessTokenProvider = () => Task.FromResult(accessToken)!;
                // The SignalR client tries these transports in its fixed preference order,
                // WebSockets first, and falls back when one is unavailable.
                options.Transports = HttpTransportType.WebSockets | HttpTransportType.ServerSentEvents | HttpTransportType.LongPolling;
            })
            .Build();
    }



    #region API FUNCTIONS

    /// <summary>
    /// Loops on pages using the page counts the server reports. Starting at 0 of 1 forces a first
    /// request for page 1. For example, 25 tenants at 10 per page come back with CurrentPage 1, 2,
    /// 3 and TotalPages 3, and the loop stops after the third page. A missing reply sets both
    /// counters to 0, which ends the loop and returns only what was collected so far, with no
    /// error.
    /// </summary>
    public async Task<IEnumerable<Microsoft365Tenant>> GetManyMicrosoft365TenantsFunctionAsync(
        CancellationToken cancellationToken = default)
    {
        List<Microsoft365Tenant> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<Microsoft365Tenant>>?
                response = await emit<Response<PaginatedResponse<Microsoft365Tenant>>>(
                    "GetManyMicrosoft365TenantsFunction",
                    new
                    {
                        page = currentPage + 1,
                        itemsPerPage = 10
                    },
                    cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// Uses the same server-driven page loop as GetManyMicrosoft365TenantsFunctionAsync. A
    /// timed-out page ends the loop with a partial list.
    /// </summary>
    public async Task<IEnumerable<JiraOrganization>> GetManyJiraOrganizationsFunctionAsync(
        CancellationToken cancellationToken = default)
    {
        List<JiraOrganization> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<JiraOrganization>>? response;
            response = await emit<Response<PaginatedResponse<JiraOrganization>>>(
                "GetManyJiraOrganizationsFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10
                },
                cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// Sends an empty argument object. Returns null when no reply arrives within the wait or the
    /// reply carries no data.
    /// </summary>
    public async Task<LocalLicencePackage?> GetAttachedLicencePackageFunctionAsync(
        CancellationToken cancellationToken = default)
    {
        var response = await emit<Response<LocalLicencePackage>>(
            "GetAttachedLicencePackageFunction",
            new {},
            cancellationToken);

        return response?.Data;
    }

    /// <summary>
    /// Makes one request only, with page 0 and up to 100 items, and does not loop. It never returns
    /// null: a missing reply yields an empty PaginatedResponse.
    /// </summary>
    public async Task<PaginatedResponse<RunningTaskPackage>>
        GetRunningTaskPackagesFunctionAsync(
            CancellationToken cancellationToken = default)
    {
        Response<PaginatedResponse<RunningTaskPackage>>? response = await emit<Response<PaginatedResponse<RunningTaskPackage>>>(
            "GetRunningTaskPackagesFunction",
            new
            {
                page = 0,
                itemsPerPage = 100
            },
            cancellationToken);

        return response?.Data ?? new PaginatedResponse<RunningTaskPackage>();
    }

    /// <summary>
    /// Returns null when the reply times out or has no data for the given id.
    /// </summary>
    public async Task<Plan?> GetPlanFunctionAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        Response<Plan>? response = await emit<Response<Plan>>(
            "GetPlanFunction",
            new
            {
                id
            },
            cancellationToken);

        return response?.Data;
    }

    public async Task<IEnumerable<PlanSummary>> GetManyPlansFunctionAsync(
        EPlanType? planType = null,
        string orderBy = "name",
        string orderType = "asc",
        CancellationToken cancellationToken = default)
    {
        // Adds at most one filter, an equality test on planType, and sends the enum's underlying
        // integer as its value. Leaving planType null sends an empty filter array.
        object[] filters = planType is null
            ? []
            : [ new { type = "eq", value = (int)planType, field = "planType" } ];

        List<PlanSummary> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<PlanSummary>>? response;
            response= await emit<Response<PaginatedResponse<PlanSummary>>>(
                "GetManyPlansFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10,
                    orderBy,
                    orderType,
                    filters
                },
                cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);

            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// orderBy and orderType are sent exactly as given, and the filter list is always empty. Pages
    /// are gathered with the same loop as the other list functions.
    /// </summary>
    public async Task<IEnumerable<UIGitOrganization_OrganizationStructure>> GetManyDevOpsPlansByOrganizationIdFunctionAsync(
        Guid organizationId,
        string orderBy = "",
        string orderType = "desc",
        CancellationToken cancellationToken = default)
    {
        List<UIGitOrganization_OrganizationStructure> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<UIGitOrganization_OrganizationStructure>>?
                response = await emit<Response<PaginatedResponse<UIGitOrganization_OrganizationStructure>>>(
                    "GetManyDevOpsPlansByOrganizationIdFunction",
                    new
                    {
                        organizationId,
                        orderBy = orderBy,
                        orderType = orderType,
                        page = currentPage + 1,
                        itemsPerPage = 10,
                        filters = Array.Empty<object>()
                    },
                    cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// The fixed max = 3 is sent with every page request, next to the normal page fields.
    /// </summary>
    public async Task<IEnumerable<CompletedTaskPackage>> GetCompletedTaskPackagesFunctionAsync(
        CancellationToken cancellationToken = default)
    {
        List<CompletedTaskPackage> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<CompletedTaskPackage>>? response;
            response = await emit<Response<PaginatedResponse<CompletedTaskPackage>>>(
                "GetCompletedTaskPackagesFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10,
                    max = 3
                },
                cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// The package id goes out under the name packageId. hideFinished is forwarded unchanged on
    /// each page request.
    /// </summary>
    public async Task<IEnumerable<RunningTask>>
        GetTasksFromPackageFunctionAsync(
            Guid id,
            bool hideFinished = false,
            CancellationToken cancellationToken = default)
    {
        List<RunningTask> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<RunningTask>>?
                response = await emit<Response<PaginatedResponse<RunningTask>>>(
                    "GetTasksFromPackageFunction",
                    new
                    {
                        packageId = id,
                        page = currentPage + 1,
                        itemsPerPage = 10,
                        hideFinished
                    },
                    cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }



    #endregion

    #region SERVER COMMUNICATION CONTROLS

    /// <summary>
    /// Returns at once only when the state is Connected. In any other state it starts the
    /// connection and then re-registers the reply handlers.
    /// </summary>
    public async Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        if (_client.State is HubConnectionState.Connected)
            return;

        await _client.StartAsync(cancellationToken);
        // "ReceiveResponse" carries a reply inline. "ReceiveData" announces a reply that must be
        // fetched as a stream. The handlers of an earlier connect are removed first, so each reply
        // is handled once.
        _client.Remove("ReceiveResponse");
        _client.Remove("ReceiveData");
        _client.On<object>("ReceiveResponse", data => handleResponse(data));
        _client.On<int, object>("ReceiveData", handleStreamResponse);
    }

    /// <summary>
    /// Stopping the connection does not complete the calls still waiting. Each of them ends on its
    /// own through its timeout or its cancellation token.
    /// </summary>
    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        if (_client.State is HubConnectionState.Disconnected)
            return;

        await _client.StopAsync(cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        await DisconnectAsync();
        await _client.DisposeAsync();
    }

    /// <summary>
    /// Registers the call, sends the request and waits up to 180 seconds for a handler to complete
    /// it. A timeout returns default. Cancellation, or a failure while sending, raises an exception
    /// to the caller. In every case the registration is removed. The reply text is deserialized
    /// with the default System.Text.Json options, which match property names case-sensitively.
    /// </summary>
    private async Task<T?> emit<T>(
        string functionName,
        object functionArguments,
        CancellationToken cancellationToken = default)
    {
        // A new Guid per call keeps concurrent calls apart. Dictionary.Add would throw if the same
        // key were registered twice.
        Guid exchangeId = Guid.NewGuid();

        // The handlers complete ResponseSource with the raw JSON text of the reply, not with a
        // parsed object.
        ApiCallResult call = new()
        {
            ExchangeId = exchangeId
        };

        // register the outgoing call
        lock (_exchanges)
            _exchanges.Add(exchangeId, call);

        _logger.Info($"Executing function {functionName}");

        string? serialized = null;

        try
        {
            // The call is registered before this send. A reply that arrives very quickly therefore
            // still finds its entry.
            await _client.SendAsync("ReceiveRequest", new
            {
                exchangeId = exchangeId,
                functionArguments = functionArguments,
                functionName = functionName
            }, cancellationToken);

            // WaitAsync throws TimeoutException once 180 seconds pass, and that is caught below. A
            // cancelled token throws instead and is not caught here.
            serialized = await call.ResponseSource.Task.WaitAsync(TimeSpan.FromSeconds(180), cancellationToken);
        } catch (TimeoutException)
        {
            _logger.Warn($"Timeout waiting for response to {functionName} (exchangeId={exchangeId})");
            // Response did not arrive
        }
        finally
        {
            // remove the registration of the outgoing call, also when sending or waiting threw
            lock (_exchanges)
                _exchanges.Remove(exchangeId);
        }

        // The whole reply, envelope included, is deserialized into T. Callers mostly pass a
        // Response<...> type so they can read Data or IsSuccess from it.
        return serialized is null
            ? default
            : JsonSerializer.Deserialize<T>(serialized);
    }

    /// <summary>
    /// SignalR hands over the payload as an untyped object. It is serialized back to JSON text so
    /// the exchange id can be read through Response&lt;object&gt;, and that same text completes the
    /// call. A reply whose id is not registered, for example one that comes after a timeout, is
    /// dropped.
    /// </summary>
    private void handleResponse(object data)
    {
        // Serialize the response
        string text = JsonSerializer.Serialize(data);

        // Deserialize the response and extract the ExchangeID
        Response<object>? response = JsonSerializer.Deserialize<Response<object>>(text)
            ?? throw new Exception("Failed to deserialize response");

        // Taking the lock keeps the lookup and the completion from racing with emit removing the
        // entry. TrySetResult ignores a second reply for the same id.
        lock (_exchanges)
        {
            // find the matching registration
            if (!_exchanges.TryGetValue(response.ExchangeId, out ApiCallResult? call))
                return;

            // Resolve the corresponding task
            call.ResponseSource.TrySetResult(text);
        }
    }

    /// <summary>
    /// Handles an announced reply by pulling its body from the server as a stream. Only the
    /// Response data type is acted on, and any other parsed value falls through the switch.
    /// Exceptions are logged and not rethrown, so the matching emit then ends by timeout or
    /// cancellation.
    /// </summary>
    private async Task handleStreamResponse(int type, object context)
    {
        try
        {
            if (!Enum.TryParse(type.ToString(), out EDataType dataType))
            {
                _logger.Warn($"Unknown data type: {type}");
                return;
            }

            switch (dataType)
            {
                case EDataType.Response:
                    // The announcement's context is converted to a DataContext through a JSON
                    // round trip. Its Id names the stream to request.
                    DataContext dataContext = JsonSerializer.Deserialize<DataContext>(JsonSerializer.Serialize(context))
                        ?? throw new Exception("Failed to deserialize data context");

                    List<byte> bytes = [];
                    // Each chunk is decoded from base64 on its own, and the bytes are appended in
                    // the order they arrive.
                    await foreach (string chunk in _client.StreamAsync<string>("StartDataStreaming", dataContext.Id))
                        bytes.AddRange(Convert.FromBase64String(chunk));
                    // Drop anything that precedes the start of the JSON payload.
                    var firstJsonIndex = bytes.IndexOf(Convert.ToByte('{'));
                    // An index of 0 leaves the bytes unchanged. If no brace is found, IndexOf
                    // returns -1 and nothing is removed, and the failed parse below is caught and
                    // logged.
                    if (firstJsonIndex > 0)
                        bytes.RemoveRange(0, firstJsonIndex);
                    // Encoding.Unicode is UTF-16 little-endian, so the bytes are read two per
                    // character. The brace search above matches its low byte, 0x7B.
                    string text = System.Text.Encoding.Unicode.GetString(bytes.ToArray());

                    // Parse the JSON string.
                    Response<object> response = JsonSerializer.Deserialize<Response<object>>(text)
                        ?? throw new Exception("Failed to deserialize response");

                    // Matches the exchange id the same way handleResponse does and completes the
                    // waiting call with the decoded text.
                    lock (_exchanges)
                        // find the matching registration
                        if (_exchanges.TryGetValue(response.ExchangeId, out ApiCallResult? call))
                            // Resolve the corresponding task
                            call.ResponseSource.TrySetResult(text);

                    break;
            }
        } catch (Exception e)
        {
            _logger.Error(e, "Error in handleStreamResponse");
        }
    }


    #endregion

    #region API TO BE TRANSFORMED INTO FUNCTIONS





    /// <summary>
    /// A null filters argument is sent as an empty array. The default order is registrationDate
    /// ascending.
    /// </summary>
    public async Task<IEnumerable<UIGitOrganization_OrganizationStructure>> GetManyGitOrganizationsFunctionAsync(
        object[]? filters = null,
        string orderBy = "registrationDate",
        string orderType = "asc",
        CancellationToken cancellationToken = default)
    {
        List<UIGitOrganization_OrganizationStructure> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<UIGitOrganization_OrganizationStructure>>? response = await emit<Response<PaginatedResponse<UIGitOrganization_OrganizationStructure>>>(
                "GetManyGitOrganizationsFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10,
                    orderBy,
                    orderType,
                    filters = filters ?? []
                },
                cancellationToken);

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    #endregion

    #region Storage

    /// <summary>
    /// No cancellation token is passed to emit. Each page therefore ends only with a reply or the
    /// 180-second timeout, and a timeout ends the loop with a partial list.
    /// </summary>
    public async Task<List<UIGetManySimplifiedStorageResult>> GetManyStoragesFunctionAsync(object[] filters)
    {
        List<UIGetManySimplifiedStorageResult> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<UIGetManySimplifiedStorageResult>>? response;

            response = await emit<Response<PaginatedResponse<UIGetManySimplifiedStorageResult>>>(
                "GetManyStoragesFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10,
                    filters
                });

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    #endregion

    #region Device

    /// <summary>
    /// The filters are forwarded unchanged on every page request, and paging stops on the server's
    /// counts or on a missing reply.
    /// </summary>
    public async Task<List<UIGetManyDevices_DeviceStructure>> GetManyDevicesFunctionAsync(object[] filters)
    {
        List<UIGetManyDevices_DeviceStructure> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<UIGetManyDevices_DeviceStructure>>? response;

            response = await emit<Response<PaginatedResponse<UIGetManyDevices_DeviceStructure>>>(
                "GetManyDevicesFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10,
                    filters
                });

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// This uses the same request shape and page loop as GetManyDevicesFunctionAsync, against a
    /// different server function.
    /// </summary>
    public async Task<List<UIGetManyDevices_DeviceStructure>> GetDevicesWithoutLicencesFunctionAsync(object[] filters)
    {
        List<UIGetManyDevices_DeviceStructure> items = [];

        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<PaginatedResponse<UIGetManyDevices_DeviceStructure>>? response;

            response = await emit<Response<PaginatedResponse<UIGetManyDevices_DeviceStructure>>>(
                "GetDevicesWithoutLicencesFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage = 10,
                    filters
                });

            items.AddRange(response?.Data?.Items ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            totalPages = response?.Data?.TotalPages ?? 0;
        }

        return items;
    }

    /// <summary>
    /// Returns null when no reply arrives in time or the reply has no data.
    /// </summary>
    public async Task<UIActivateDevicesResult?> ActivateDevicesFunctionAsync(Guid[] deviceIds, Guid licenseId)
    {
        var response = await emit<Response<UIActivateDevicesResult>>(
            "ActivateDevicesFunction",
            new
            {
                deviceIds,
                licenseId
            });
        return response?.Data;
    }

    #endregion

    #region Password

    /// <summary>
    /// The reply reports the total number of entries rather than a page count, so the page count is
    /// computed here from that total and the page size this method requests.
    /// </summary>
    public async Task<IEnumerable<UIAddPasswordArguments>> GetManyPasswordsFunctionAsync(
        object[] filters)
    {
        List<UIAddPasswordArguments> items = [];

        const int itemsPerPage = 10;
        int currentPage = 0;
        int totalPages = 1;

        while (currentPage < totalPages)
        {
            Response<UIPagedResult<UIAddPasswordArguments>>? response;

            response = await emit<Response<UIPagedResult<UIAddPasswordArguments>>>(
                "GetManyPasswordsFunction",
                new
                {
                    page = currentPage + 1,
                    itemsPerPage,
                    filters
                });

            items.AddRange(response?.Data?.Result ?? []);
            currentPage = response?.Data?.CurrentPage ?? 0;
            // The number of pages is the entry total divided by the page size, rounded up. For
            // example, 23 entries give 23 / 10.0 = 2.3, which rounds up to 3 pages. A missing
            // reply or 0 entries gives 0, which ends the loop.
            totalPages = (int)Math.Ceiling((response?.Data?.TotalEntries ?? 0) / (double)itemsPerPage);
        }

        return items;
    }

    public async Task<Guid> AddPasswordFunctionAsync(
        string name,
        EPasswordType type,
        string value,
        bool isSystemPassword = false,
        string description="")
    {
        const string functionName = "AddPasswordFunction";
        // Unlike the other functions, the arguments here are a typed UIAddPasswordArguments object
        // rather than an anonymous one.
        var result = await emit<Response<UIGuidArgument>>(functionName, new UIAddPasswordArguments
        {
            Type = type,
            Name = name,
            Description = description,
            PasswordValue = value,
            IsSystemPassword = isSystemPassword
        });

        // Throws if the reply timed out, had no Data, or had no Id. A Guid is returned only on
        // success.
        return result?.Data?.Id ?? throw new Exception("Failed to add password");
    }

    #endregion

    #region Eldalin Business Appliance

    /// <summary>
    /// Returns false both when the server reports failure and when no reply arrives within the
    /// wait.
    /// </summary>
    public async Task<bool> AuthenticateByLicenceKeyFunctionAsync(string licenseKey)
    {
        var response = await emit<Response<object>>("AuthenticateByLicenceKeyFunction", new
        {
            licenseKey = licenseKey
        });

        return response?.IsSuccess ?? false;
    }

    /// <summary>
    /// Sends the id, capacity and used space as they are. False means either a reported failure or
    /// a timeout.
    /// </summary>
    public async Task<bool> XbaUpdateStorageCapacityFunctionAsync(Guid id, long capacity, long usedSpace)
    {
        var response = await emit<Response<object>>("XbaUpdateStorageCapacityFunction", new
        {
            id,
            capacity,
            usedSpace
        });

        return response?.IsSuccess ?? false;
    }

    /// <summary>
    /// The S3 settings are nested under s3. The password and the worker are each referenced by an
    /// object holding only an id. Throws when the reply has no id.
    /// </summary>
    public async Task<Guid> XbaAddStorageFunctionAsync(
        string name,
        EBusinessStorageType type,
        string endpoint,
        string bucketName,
        string accessKey,
        Guid passwordId,
        Guid workerId,
        long capacity,
        string description)
    {
        var response = await emit<Response<UIGuidArgument>>("XbaAddStorageFunction", new
        {
            name = name,
            type = type,
            capacity = capacity,
            description = description,
            s3 = new
            {
                accessKey = accessKey,
                bucketName = bucketName,
                endpoint = endpoint,
                hmacPasswordId = new
                {
                    id = passwordId
                },
                webLocationId = new
                {
                    id = workerId
                }
            }
        });

        return response?.Data?.Id ?? throw new Exception("Failed to add storage");
    }

    /// <summary>
    /// The reply content is ignored, but emit still waits up to 180 seconds for it. A timeout here
    /// is not reported to the caller.
    /// </summary>
    public async Task XbaUpdateStorageEndpointsFunctionAsync(Guid storageId, IEnumerable<string> ipAddresses)
    {
        await emit<object>("XbaUpdateStorageEndpointsFunction", new
        {
            storageId,
            ipAddresses
        });
    }

    #endregion
}
