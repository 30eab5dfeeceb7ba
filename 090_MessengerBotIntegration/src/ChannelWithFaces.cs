// ChannelEventSubscriber's ChannelWithFaces.GetAllChannelsWithFaces is MessengerConfigConverter's.
global using ChannelWithFaces = MessengerConfigConverter;
