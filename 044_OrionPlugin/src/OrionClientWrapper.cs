/*
 * Wraps an Orion Pro web-service client. It logs in with an MD5-hashed password to get a token,
 * caches reference data such as devices, device items, entry points, sections, event types, COM
 * ports and the items this account may control, then uses that token and those cached filters to
 * count and fetch events and to send door-control commands. CreateAsync is the entry point: it
 * retries the full load until it succeeds or is cancelled. A successful door command raises
 * DoorOpened with the resolved device item name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Localization;
using OrionPlugin.Service;
using OrionWsdlService;
using OrionServiceException = PluginException;
using Strings = Localization.Strings;

internal class OrionClientWrapper : IDisposable {
  private static IMcLogger Logger => OrionIntegrationPlugin.Logger;
  private readonly OrionProClient _orionClient;
  private string _token;
  private string _login;
  private string _password;
  /// <summary>
  /// Static, so every instance shares one array and the most recent LoadEntryPoints call on any
  /// instance sets it.
  /// </summary>
  private static TEntryPoint[] _entryPoints;
  /// <summary>
  /// Filled by LoadItemsForLogin; OpenDoorAsync only sends commands for items found in this list.
  /// </summary>
  private List<TItem> _itemsAvailableForLogin;
  public delegate void DoorOpenedHandler(string deviceNameForOpening, string personFullName, OrionEventPassMode passMode);
  public event DoorOpenedHandler DoorOpened;
  public TEventType[] EventTypes { get; private set; }
  public TSection[] Sections { get; private set; }
  public TDevice[] Devices { get; private set; }
  public TComPort[] ComPorts { get; private set; }
  public TDeviceItem[] DeviceItems { get; private set; }

  /// <summary>
  /// Private so callers go through CreateAsync, which returns an instance only after a successful
  /// LoadGeneralData.
  /// </summary>
  private OrionClientWrapper(string serviceAddress, string login, string password) {
    _orionClient = OrionClientFactory.CreateOrionClient(serviceAddress);
    _login = login;
    _password = password;
  }

  public static async Task<OrionClientWrapper> CreateAsync(string serviceAddress, string login, string password, CancellationToken cancellationToken) {
    var wrapper = new OrionClientWrapper(serviceAddress, login, password);
    try {
      // Repeats the whole load until it succeeds or the token is cancelled, waiting 10 seconds
      // between attempts.
      await Task.Run(async () => {
        while (!cancellationToken.IsCancellationRequested) {
          try {
            wrapper.LoadGeneralData();
            return;
          } catch (Exception exception) {
            Logger.LogException(exception, "An error occured while try to load general data from Orion Pro");
            // A cancelled delay throws, which leaves the loop and reaches the outer catch that
            // disposes the wrapper.
            await Task.Delay(10000, cancellationToken);
          }
          cancellationToken.ThrowIfCancellationRequested();
        }
      });
      // If cancellation was already requested, the loop body never runs and the task ends
      // normally; this check throws instead, so an unloaded wrapper is never returned.
      cancellationToken.ThrowIfCancellationRequested();
    } catch {
      wrapper.Dispose();
      throw;
    }
    return wrapper;
  }

  /// <summary>
  /// Login must come first because every later step passes _token. Any exception stops the
  /// sequence, and properties loaded before it keep their new values.
  /// </summary>
  public void LoadGeneralData() {
    Login();
    LoadDevices();
    LoadDeviceItems();
    LoadEntryPoints();
    LoadSections();
    LoadEventTypes();
    LoadComPorts();
    LoadItemsForLogin();
  }

  /// <summary>
  /// Counts events filtered by the cached event types, entry points and sections. On failure it
  /// logs in again so the next call has a new token, then throws. On success it extends the token.
  /// </summary>
  public int GetEventsCount(DateTime beginTime, DateTime endTime) {
    var result = _orionClient.GetEventsCount(beginTime, endTime, EventTypes, null, _entryPoints, Sections, null, _token);
    if (!result.Success) {
      Login();
      throw new OrionServiceException(string.Format("An error occured while get events count: {0}", result.ServiceError));
    }

    ExtendToken();
    var count = result.OperationResult;
    return count;
  }

  /// <summary>
  /// Fetches one page of events, starting at offset and taking eventsNumber items, sorted by
  /// EventDate ascending. A failure throws without logging in again.
  /// </summary>
  public List<TEvent> GetEvents(DateTime beginTime, DateTime endTime, int offset, int eventsNumber) {
    var result = _orionClient.GetEvents(
      beginTime,
      endTime,
      EventTypes,
      offset,
      eventsNumber,
      null,
      _entryPoints,
      Sections,
      null,
      _token);
    if (!result.Success)
      throw new OrionServiceException(string.Format("An error occured while get events: {0}", result.ServiceError));

    var events = result
      .OperationResult
      .OrderBy(item => item.EventDate)
      .ToList();
    return events;
  }

  /// <summary>
  /// Declared async void, so callers cannot await it; every exception is caught and logged below.
  /// </summary>
  public async void OpenDoorAsync(PersonRawEvent request) {
    try {
      Logger.LogInfo("OrionClientWrapper. OpenDoor by two-factor verification");

      // A request matches only if both ItemId and ItemType equal an item this account may control.
      var itemsToAccess = _itemsAvailableForLogin
        .Where(item => item.ItemId == request.ItemId && item.ItemType == request.ItemType)
        .ToArray();
      if (!itemsToAccess.Any()) {
        Logger.LogError("Try to send command for opening to Orion reader, which is not avaliable for current Orion account");
        return;
      }

      await Task.Delay(TimeSpan.FromMilliseconds(500));

      var response = await _orionClient.ControlItemsAsync(
        _token,
        itemsToAccess,
        8,
        (Int32)request.PassMode,
        request.PersonId);
      // On failure, reloads all general data, including a new login, before giving up on this
      // request; an exception from the reload ends up in the catch below.
      if (!response.@return.Success) {
        Logger.LogError(string.Format("Can't control device in Orion system. Error: {0}", response.@return.ServiceError));
        LoadGeneralData();
        return;
      }

      var itemsIds = response.@return.OperationResult
        .Select(item => item.ItemId);
      // Uses the first cached device item whose Id appears in the returned items, otherwise the
      // localized unknown-door text.
      var deviceItemName = DeviceItems.FirstOrDefault(deviceItem => itemsIds.Contains(deviceItem.Id))?.Name
        ?? Strings.Plugins.Integration.Orion.TwoFactorVerification.OpenedUnknownDoor;

      var personFullName = $"{request.FirstName} {request.LastName}";
      DoorOpened?.Invoke(deviceItemName, personFullName, (OrionEventPassMode)request.PassMode);
    } catch {
      Logger.LogError("An error occured while control Orion item");
    }
  }

  /// <summary>
  /// If Close throws, Abort tears down the channel so the wrapper can still be disposed.
  /// </summary>
  public void Dispose() {
    try {
      _orionClient.Close();
    } catch (Exception exception) {
      _orionClient.Abort();
      Logger.LogError(string.Format("An error occured while close WCF Client: {0}", exception.Message));
    }
  }

  private void Login() {
    var passwordHash = MD5Helper.MD5Hash(_password);
    var result = _orionClient.GetLoginToken(_login, passwordHash);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get token for login");

    _token = result.OperationResult;
  }

  private void LoadEntryPoints() {
    var countResult = _orionClient.GetEntryPointsCount(_token);
    if (!countResult.Success)
      throw new OrionServiceException("An error occured while get entry points count");
    // Asks for the count first, then requests that many entry points from offset 0, so the whole
    // list is fetched at once.
    var result = _orionClient.GetEntryPoints(0, countResult.OperationResult, _token);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get entry points");

    _entryPoints = result.OperationResult;
  }

  private void LoadEventTypes() {
    var result = _orionClient.GetEventTypes(_token);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get event types");

    EventTypes = result.OperationResult;
  }

  private void LoadItemsForLogin() {
    // Passes an empty item array as the third argument.
    var result = _orionClient.GetItemsForLogin(_token, _login, new TItem[] { });
    if (!result.Success)
      throw new OrionServiceException("An error occured while get event types");

    _itemsAvailableForLogin = result.OperationResult.ToList();
  }

  private void LoadComPorts() {
    var result = _orionClient.GetComPorts(_token);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get com ports list");

    ComPorts = result.OperationResult;
  }

  private void LoadDevices() {
    var result = _orionClient.GetDevices(_token);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get device list");

    Devices = result.OperationResult;
  }

  private void LoadSections() {
    var result = _orionClient.GetSections(_token);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get sections");

    Sections = result.OperationResult;
  }

  private void LoadDeviceItems() {
    // The request is limited to the channel ids defined by OrionClientFactory.
    var result = _orionClient.GetDevicesItems(OrionClientFactory.ChannelIds, _token);
    if (!result.Success)
      throw new OrionServiceException("An error occured while get device items list");

    DeviceItems = result.OperationResult;
  }

  /// <summary>
  /// On success, the token is replaced with the returned one. A failure with error code "0" keeps
  /// the current token without throwing, and any other error code throws.
  /// </summary>
  private void ExtendToken() {
    var result = _orionClient.ExtendTokenExpiration(_token);
    if (result.Success)
      _token = result.OperationResult;
    else if (result.ServiceError.ErrorCode != "0")
      throw new OrionServiceException("An error occured while extend token for login");
  }
}
