using System;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;

/// <summary>
/// The bare 32-byte TI-6000WD headers (no body) of the messages the server starts itself; ResponseMessageFactory
/// parses them into a TrueIpPacket and then sets the body, ids and sequence number.
/// </summary>
internal static class PayloadGenerator
{
    public static byte[] CreateHangUpPayload()
    {
        return Create(TI_6000WD_MethodType.Call, (byte)TI_6000WD_CallAction.VtcToVtoInviteResponse);
    }

    public static byte[] CreateByePayload()
    {
        return Create(TI_6000WD_MethodType.Call, (byte)TI_6000WD_CallAction.VtoToVtcByeRequest);
    }

    public static byte[] CreateUnlockPayload()
    {
        return Create(TI_6000WD_MethodType.Control, (byte)TI_6000WD_ControlAction.VtcToVtoUnlockRequest);
    }

    private static byte[] Create(TI_6000WD_MethodType method, byte action)
    {
        var header = new byte[TrueIpPacket.HeaderSize];
        Buffer.BlockCopy(TrueIpPacket.DefaultHeader, 0, header, 0, TrueIpPacket.DefaultHeader.Length);
        header[10] = (byte)method;
        header[11] = action;
        return header;
    }
}
