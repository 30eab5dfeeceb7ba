/*
 * Prefixes a payload with a four-byte header whose last two bytes hold the payload length, high
 * byte first; empty input is returned unchanged.
 */
using System;
using MideDor.DevCon.Compro.Basic.RTP.Core;

public class RtspInterleaving {
    public static Byte[] AddInterleavedHeader(Byte[] b) {
		if (b.Length < 1) {
			return b;
		}

		Byte[] buffer = new Byte[b.Length + 4];

        buffer[0] = 0x24;
        buffer[1] = 0x01;
        buffer[2] = unchecked((byte)(b.Length >> 8));
        buffer[3] = unchecked((byte)b.Length);

        Buffer.BlockCopy(b, 0, buffer, 4, b.Length);

        return buffer;
    }
}
