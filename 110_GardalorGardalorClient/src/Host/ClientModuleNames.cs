// The client framework's modules GardalorClientModule registers, built under other names (051's, written for its
// client framework): the configuration services and the viewers' renderer.
global using ConfigProvidingModule = Gate.VideoBridge.Services.ConfigProvidingClientServicesModule;
global using GuiModule = Gate.VideoBridge.Services.GuiModule;
// The client's own classes under the names its module registers them by: the common configuration's holder and the
// live channels' controller.
global using CommonConfigController = Gardalor.GardalorClient.ClientConfigHolder;
global using RtChannelProvider = Gardalor.GardalorClient.ClientRealTimeCameraChannelsController;
// The receiver of a live channel's events from its server's info channel (065's InfoChannelReceiver, the readable
// version of ChannelEventReceiver) under the name the client's channel controller makes it by.
global using ClientEventReceiver = InfoChannelReceiver;
