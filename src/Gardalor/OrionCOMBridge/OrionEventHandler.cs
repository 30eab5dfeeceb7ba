/*
 * Signature for handlers that each receive a single OrionDatagram from the bridge.
 */
namespace Gardalor.OrionCOMBridge
{
	public delegate void OrionEventRecvHandler(Gardalor.OrionCOMPacket.OrionDatagram datagram);
}
