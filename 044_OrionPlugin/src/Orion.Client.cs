/*
 * Wraps a SOAP client for an Orion Pro service. CreateAsync builds the wrapper and retries
 * Initialize until it succeeds or the token is cancelled. Initialize logs in for a session token
 * and then caches reference lists. GetEventsCount and GetEvents filter by the cached event types,
 * entry points and sections, so they depend on a completed Initialize. OpenDoorAsync sends a
 * control command for a permitted reader and raises OnOpenDoorByTwoFactorVerification with the
 * door name. The token is shared state that every call passes: it is renewed after a failed count
 * and extended after a successful one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OrionPlugin.Service;
using OrionWsdlService;

internal class OrionClientWrapper : IDisposable
{
    #region ctors

    /// <summary>
    /// Private, so instances come only from CreateAsync. The plain credentials are kept because
    /// LoadToken needs them again whenever the token is reloaded.
    /// </summary>
    private OrionClientWrapper(string baseAddress, string username, string password)
    {
        _orionClient = OrionClientFactory.CreateOrionClient(baseAddress);
        _userName = username;
        _password = password;
    }

    #endregion

    #region events definition

    public delegate void DoorOpenedHandler(string deviceNameForOpening, string personFullName, OrionEventPassMode passMode);

    public event DoorOpenedHandler OnOpenDoorByTwoFactorVerification;

    #endregion

    #region properties

    private readonly OrionProClient _orionClient;
    private string _token;

    private string _userName;
    private string _password;
    
    /// <summary>
    /// Static, so every wrapper instance shares one entry point list, and each Initialize
    /// overwrites it for all of them.
    /// </summary>
    private static TEntryPoint[] _entryPoints;
    public TEventType[] EventTypes { get; private set; }
    public TSection[] Sections { get; private set; }
    public TDevice[] Devices { get; private set; }
    public TComPort[] ComPorts { get; private set; }
    public TDeviceItem[] DeviceItems { get; private set; }
    /// <summary>
    /// Stays null until LoadItemsAvailableForLogin succeeds. OpenDoorAsync filters this list to
    /// decide which readers may be controlled.
    /// </summary>
    private List<TItem> _itemsAvailableForLogin;

    #endregion

    #region public methods

    /// <summary>
    /// Initialize is retried every 10 seconds, and each failure is logged. The loop ends on the
    /// first success or on cancellation.
    /// </summary>
    public static async Task<OrionClientWrapper> CreateAsync(string baseAddress, string username, string password, CancellationToken ct)
    {
        var cl = new OrionClientWrapper(baseAddress, username, password);
        try
        {
            await Task.Run(async () =>
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        cl.Initialize();
                        break;
                    }
                    catch (Exception ex)
                    {
                        OrionIntegrationPlugin.Logger.LogException(
                            ex,
                            "An error occured while try to load general data from Orion Pro");

                        // Passing ct makes the wait throw when cancellation happens, so a
                        // cancelled token ends the loop at once instead of waiting out the full
                        // delay.
                        await Task.Delay(10000, ct);
                    }

                    ct.ThrowIfCancellationRequested();
                }
            });
            // Cancellation is checked again after the loop, so a cancelled token never returns a
            // wrapper, even one that did initialize; the wrapper is then disposed.
            ct.ThrowIfCancellationRequested();
        }
        catch
        {
            cl.Dispose();
            throw;
        }
        return cl;
    }

    public void Initialize()
    {
        // The token must load first because every later load sends _token. If any step throws, the
        // steps after it are skipped, while fields set by earlier steps keep their new values.
        LoadToken();
        LoadDevices();
        LoadDeiveItems();
        LoadEntryPoints();
        LoadSections();
        LoadEventTypes();
        LoadComPorts();
        LoadItemsAvailableForLogin();
    }

    /// <summary>
    /// On failure the token is reloaded before throwing, so the caller's next attempt uses a fresh
    /// login. On success the token's lifetime is extended.
    /// </summary>
    public int GetEventsCount(DateTime beginTime, DateTime endTime)
    {
        var result = _orionClient.GetEventsCount(beginTime, endTime, EventTypes, null, _entryPoints, Sections, null, _token);
        if (!result.Success)
        {
            LoadToken();
            throw new PluginException($"An error occured while get events count: {result.ServiceError}");
        }

        ExtendTokenExpiration();

        return result.OperationResult;
    }

    public List<TEvent> GetEvents(DateTime beginTime, DateTime endTime, int offset, int eventsNumber)
    {
        // Unlike GetEventsCount, a failure here does not reload the token. The sort by EventDate
        // applies only to the page that offset and eventsNumber select.
        var result = _orionClient.GetEvents(beginTime, endTime, EventTypes, offset, eventsNumber, null, _entryPoints, Sections, null, _token);
        if (!result.Success)
        {
            throw new PluginException($"An error occured while get events: {result.ServiceError}");
        }

        return result.OperationResult.OrderBy(x => x.EventDate).ToList();
    }

    /// <summary>
    /// Being async void, it lets no exception reach the caller. Every failure, including one from
    /// the Initialize call below, ends in the catch block, which logs a generic message.
    /// </summary>
    public async void OpenDoorAsync(PersonRawEvent request)
    {
        try
        {
            OrionIntegrationPlugin.Logger.LogInfo("OrionClientWrapper. OpenDoor by two-factor verification");
            
            // A reader qualifies only when both its ItemId and its ItemType match the request.
            var itemsForControl = _itemsAvailableForLogin
                .Where(d => d.ItemId == request.ItemId && d.ItemType == request.ItemType).ToArray();

            if (!itemsForControl.Any())
            {
                OrionIntegrationPlugin.Logger.LogError("Try to send command for opening to Orion reader, which is not avaliable for current Orion account");
                return;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(500));

            // The command carries the request's PassMode and PersonId for the selected items.
            var response = await _orionClient.ControlItemsAsync(_token, itemsForControl, 8, request.PassMode, request.PersonId);
            if (!response.@return.Success)
            {
                OrionIntegrationPlugin.Logger.LogError($"Can't control device in Orion system. Error: {response.@return.ServiceError}");
                // After a failed command, all cached data and the token are reloaded so that the
                // next request starts from a fresh state.
                Initialize();
                return;
            }

            var operationResults = response.@return.OperationResult;
            var openDeviceIds = operationResults.Select(y => y.ItemId);

            // The name comes from the first cached device item whose Id appears among the returned
            // ItemIds. For example, results for items 12 and 15 with a cached item 15 named "Gate"
            // give "Gate". When nothing matches, the localized unknown-door text is used.
            var deviceNameForOpening = DeviceItems
                .FirstOrDefault(x => openDeviceIds.Contains(x.Id))?.Name ?? Localization.Strings.Plugins.Integration.Orion.TwoFactorVerification.OpenedUnknownDoor;

            var personFullName = $"{request.FirstName} {request.Surname}";

            // The raw PassMode is cast to OrionEventPassMode for subscribers. The event fires only
            // after a successful control response.
            OnOpenDoorByTwoFactorVerification?.Invoke(deviceNameForOpening, personFullName, (OrionEventPassMode) request.PassMode);
        }
        catch
        {
            OrionIntegrationPlugin.Logger.LogError("An error occured while control Orion item");
        }
    }

    /// <summary>
    /// Close can throw, for example on a faulted channel. Abort then tears the channel down without
    /// a graceful close, so disposing never throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _orionClient.Close();
        }
        catch (Exception ex)
        {
            _orionClient.Abort();
            OrionIntegrationPlugin.Logger.LogError($"An error occured while close WCF Client: {ex.Message}");
        }
    }

    #endregion

    #region private methods

    private void LoadToken()
    {
        // The service receives the MD5 hash of the stored password, never the plain value.
        var password = Gardalor.MD5Helper.MD5Hash(_password);

        var tokenResult = _orionClient.GetLoginToken(_userName, password);
        if (!tokenResult.Success)
        {
            throw new PluginException("An error occured while get token for login");
        }

        _token = tokenResult.OperationResult;
    }

    private void LoadEntryPoints()
    {
        var entryPointsCountResult = _orionClient.GetEntryPointsCount(_token);
        if (!entryPointsCountResult.Success)
        {
            throw new PluginException("An error occured while get entry points count");
        }

        // The count's OperationResult is used as the page size to fetch every entry point in one
        // call from offset 0.
        var entryPointsResult = _orionClient.GetEntryPoints(0, entryPointsCountResult.OperationResult, _token);

        if (!entryPointsResult.Success)
        {
            throw new PluginException("An error occured while get entry points");
        }

        _entryPoints = entryPointsResult.OperationResult;
    }

    private void LoadEventTypes()
    {
        var types = _orionClient.GetEventTypes(_token);
        if (!types.Success)
        {
            throw new PluginException("An error occured while get event types");
        }

        this.EventTypes = types.OperationResult;
    }

    private void LoadItemsAvailableForLogin()
    {
        var res = _orionClient.GetItemsForLogin(_token, _userName, Array.Empty<TItem>());
        if (!res.Success)
        {
            throw new PluginException("An error occured while get event types");
        }

        this._itemsAvailableForLogin = res.OperationResult.ToList();
    }

    private void LoadComPorts()
    {
        var ports = _orionClient.GetComPorts(_token);
        if (!ports.Success)
        {
            throw new PluginException("An error occured while get com ports list");
        }

        this.ComPorts = ports.OperationResult;
    }

    private void LoadDevices()
    {
        var devices = _orionClient.GetDevices(_token);
        if (!devices.Success)
        {
            throw new PluginException("An error occured while get device list");
        }

        this.Devices = devices.OperationResult;
    }

    private void LoadSections()
    {
        var sections = _orionClient.GetSections(_token);
        if (!sections.Success)
        {
            throw new PluginException("An error occured while get sections");
        }

        this.Sections = sections.OperationResult;
    }
    
    private void LoadDeiveItems()
    {
        var deviceItems = _orionClient.GetDevicesItems(OrionClientFactory.ChannelIds, _token);
        if (!deviceItems.Success)
        {
            throw new PluginException("An error occured while get device items list");
        }

        this.DeviceItems = deviceItems.OperationResult;
    }

    /// <summary>
    /// On success, the returned token replaces the current one. On failure, an error code of "0"
    /// keeps the old token without throwing, while any other code throws.
    /// </summary>
    private void ExtendTokenExpiration()
    {
        var extendedToken = _orionClient.ExtendTokenExpiration(_token);
        if (extendedToken.Success)
        {
            _token = extendedToken.OperationResult;
        }
        else if (extendedToken.ServiceError.ErrorCode != "0")
        {
            throw new PluginException("An error occured while extend token for login");
        }
    }

    #endregion
}
