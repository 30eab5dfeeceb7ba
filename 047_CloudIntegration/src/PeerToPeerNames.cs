// The peer classes' names for things that stand elsewhere under other names (as the other folders' alias files).
// The messages over a peer link are binary-serialized (013's BinarySerializer).
global using MessageSerializer = BinarySerializer;
// ServerPeerManager's message factory is PeerConnector's: the messages XORed with the link's salt.
global using PeerPacketSerializer = XorEncrypt;
