// The namespaces OrionPacket.cs's usings name for the datagram's encoder and decoder: the built OrionDatagram
// (OrionCOMPacket.cs) writes (ToArray) and reads (OrionDatagramFromArray) the datagrams whose codes OrionPacket.cs holds.
namespace Gardalor.OrionCOMPacket.Encoder { }
namespace Gardalor.OrionCOMPacket.Decoder { }
