// The channel status REST resource's converter (ChannelRestResourceResolver, ChannelStatusResource) is the channels'
// status provider: the same construction (the video server provider, the live channels) and ToRestChannelsStatus.
global using RestChannelStatusConverter = ChannelsStatusProvider;
