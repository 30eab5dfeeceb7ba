// 051's bridge (SyncThread, WindowPresenterService) names for built classes: the client's system events channel is
// 065's ServerSystemEventsChannel (relays the info channels' system events to its subscribers, sends generated ones to
// the server) under its interface IServerSystemEventsChannel; the storage of the servers' addresses it is made with is
// 065's IServerUrlRegistry; the window service the bridge serves is 064's IGateWindowService (the same two one-way
// operations); the client configuration it reads is 051's ClientConfigHolder (ClientCmnConfig); the connection page's
// UserCommonSettings (GetServerAdress) is 051's ServerUrlHelper.
global using IClientRealTimeSystemEventsChannel = IServerSystemEventsChannel;
global using ClientRealTimeSystemEventsChannel = ServerSystemEventsChannel;
global using ServerUrlStorage = IServerUrlRegistry;
global using IWindowPresenterService = IGateWindowService;
global using ClientConfigWrapper = Gate.VideoBridge.Common.ClientConfigHolder;
global using UserCommonSettings = Gate.VideoBridge.Common.ServerUrlHelper;
