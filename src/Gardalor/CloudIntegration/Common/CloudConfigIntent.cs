/*
 * Each intent uses its own bit, so PeerAndCloud is 0b01 + 0b10 = 0b11, with both bits set.
 */
namespace Gardalor.CloudIntegration.Common
{
    enum CloudConfigIntent
    {
        None        = 0b00,
        Cloud       = 0b01,
        Peer        = 0b10,
        PeerAndCloud = Cloud + Peer
    }
}
