// 051's ServerBridge names for built classes: Credentials = 022's UserCredentials (the same server, port, user, password
// hash and user type), ProxyCameraService = 081's ProxyCameraServiceProvider (the same arguments), CommonConfigException =
// 078's ConfigStorageException (what a server answers when it cannot give its configuration).
global using Credentials = Gardalor.Configurator.UserCredentials;
global using ProxyCameraService = Gardalor.RealTimeFrameProviding.ProxyCameraServiceProvider;
global using CommonConfigException = Gardalor.ConfigProviding.ConfigStorageException;
