// The names ParsecEventProcessor (ParsecPlugin.cs) and its settings view models call the plug-in's own classes by:
// the settings editor is ParsecSettingsViewModel in ParsecPluginSettingsWindow, its general part
// ParsecGeneralSettingsViewModel, its channel part's face-recognition view model FaceRecognitionChannelSettingsViewModel,
// a territory node TreeItemTerritory, the ONVIF connection ExternalAuthorizationSender.
global using ParsecSettingsESE = ParsecPlugin.ParsecSettingsViewModel;
global using ParsecPluginSettingsViewModel = ParsecPlugin.ParsecSettingsViewModel;
global using ParsecSettingsWindow = ParsecPlugin.ParsecPluginSettingsWindow;
global using OnvifConnection = ParsecPlugin.Onvif.ExternalAuthorization.ExternalAuthorizationSender;
global using ParsecGeneralSettingsViewModel = ParsecPlugin.Settings.GeneralSettings.ParsecGeneralSettingsViewModel;
global using TreeItemTerritory = ParsecPlugin.Parsec.TreeItemTerritory;
global using FaceRecognitionChannelSettingsViewModel = ParsecPlugin.Onvif.FaceRecognitionChannelSettings.FaceRecognitionChannelSettingsViewModel;
global using AccessPointList = ParsecPlugin.AccessPointList;
// The event receivers' names (ParsecEventMessagesReceiversManager, ParsecEventMessagesReceiversContext): a domain's
// receiver is ParsecEventReceiver, started on a connector, the integration service client made of the host's address
// and port; its session is DomainSessionManager.
global using ParsecEventMessagesReceiver = ParsecPlugin.ParsecEventReceiver;
global using ParsecHostConfiguration = ParsecPlugin.Parsec.IntegrationServiceSoapClient;
global using ParsecIntegrationClient = ParsecPlugin.Parsec.IntegrationServiceSoapClient;
global using DomainSessionManager = ParsecPlugin.Parsec.DomainSessionManager;
