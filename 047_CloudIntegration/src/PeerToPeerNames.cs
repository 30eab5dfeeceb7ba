// The peer classes' names for things that stand elsewhere under other names (as the other folders' alias files).
// The messages over a peer link are binary-serialized (013's BinarySerializer).
global using MessageSerializer = BinarySerializer;
// ServerPeerManager's message factory is PeerConnector's: the messages XORed with the link's salt.
global using PeerPacketSerializer = XorEncrypt;
// PeerServerService's stream buffers are the memory manager its peers' messages take (same sizes as ServerPeerManager's).
global using StreamBufferFactory = BytesMemoryManagerFactory;
// The peer service's multi-server disabled features provider is 078's (the REST resources take it under the same name).
global using DisabledFeaturesProvider = DisabledFeaturesInfoProvider;
