// The names ParsecEventProcessor (ParsecPlugin.cs) and its settings view models call the plug-in's own classes by:
// the settings editor is ParsecSettingsViewModel in ParsecPluginSettingsWindow, its general part
// ParsecGeneralSettingsViewModel, its channel part's face-recognition view model FaceRecognitionChannelSettingsViewModel,
// a territory node TreeItemTerritory, the ONVIF connection ExternalAuthorizationSender.
global using ParsecSettingsESE = ParsecPlugin.ParsecSettingsViewModel;
global using _amzqBCqyWTD24ErnIvNJ8P5DHyf = ParsecPlugin.ParsecSettingsViewModel;
global using ParsecSettingsWindow = ParsecPlugin.ParsecPluginSettingsWindow;
global using OnvifConnection = ParsecPlugin.Onvif.ExternalAuthorization.ExternalAuthorizationSender;
global using _JeHQGkotsHYGikJ9POJdhiggUUl = ParsecPlugin.Settings.GeneralSettings.ParsecGeneralSettingsViewModel;
global using _d8mWYsVzui20qxzBrjqYWyNAjSG = ParsecPlugin.Parsec.TreeItemTerritory;
global using _jdgdc1IIvqoNMMpnWCIqNQGP5zI = ParsecPlugin.Onvif.FaceRecognitionChannelSettings.FaceRecognitionChannelSettingsViewModel;
global using _1lF8BH22OCZjZnqzR0jajCfPrRG = ParsecPlugin.AccessPointList;
// The event receivers' names (ParsecEventMessagesReceiversManager, ParsecEventMessagesReceiversContext): a domain's
// receiver is ParsecEventReceiver, started on a connector, the integration service client made of the host's address
// and port; its session is DomainSessionManager.
global using ParsecEventMessagesReceiver = ParsecPlugin.ParsecEventReceiver;
global using ParsecHostConfiguration = ParsecPlugin.Parsec.IntegrationServiceSoapClient;
global using _k0sMq2qMEy3yOXaAzJpxbw0Gge0 = ParsecPlugin.Parsec.IntegrationServiceSoapClient;
global using _5vdMaOx8nmozHqqlbCnCxi1EGir = ParsecPlugin.Parsec.DomainSessionManager;
