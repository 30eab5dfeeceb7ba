// The bridge program's names for built classes: the storage of the servers' addresses its system events channel is
// made with is 065's IServerUrlRegistry; the archive viewer's reader of a channel's archive intervals and frames
// (the archive receivers' fabric, the configuration readers, the user) is 051's ArchiveIntervalsAndFramesReceiver;
// the server, port, user and password hash the bridge signs in with are 022's UserCredentials.
global using PersistentConnectionServersUrlsStorage = IServerUrlRegistry;
global using VMSdkWorker = Gardalor.GUI.ArchiveIntervalsAndFramesReceiver;
global using ConnectionAuthInfo = Gardalor.Configurator.UserCredentials;
// The configuration the settings form and page read (ClientContext.ClientCmnConfig) is the one the sync thread reads
// (ClientContextWithSc).
global using ClientContext = Gardalor.MacroscopOrionBridge.ClientContextWithSc;
