// The client's channel of the server's system events, as 065's SystemEventSubscriptionManager (and 110's client
// builder) name it: 065's ServerSystemEventsChannel (ServerSystemEventsChannel.2.cs; its other version
// ServerSystemEventsChannel.cs is the one that names IServerEventGenerator).
global using ClientRealTimeSystemEventsChannel = ServerSystemEventsChannel;
