/*
 * Parses a body of Count 32-bit SSRCs read one after another, then a one-byte length followed by
 * that many bytes decoded as UTF-8 into Reason. Count must be set before ReadBody runs, because
 * its setter allocates the array the loop fills.
 */
using System;
using Gardalor;
using System.Text;

public class
ByeBlock
    : RtcpPacket
{
    public override int
    Count
    {
        get
        {
            return ssrcs == null ?
                0 : ssrcs.Length;
        }
        set
        {
            // Setting Count replaces the array with a zeroed one of that size, so any SSRCs held
            // before are lost, and a negative value throws.
            ssrcs = new uint[value];
        }
    }

    private uint[] ssrcs;
    private string reason = string.Empty;

    public
    ByeBlock() {
        length = 203;
    }

    public string
    Reason
    {
        get
        {
            return reason;
        }
        private set
        {
            reason = value;
        }
    }

    protected override void
    ReadBody(
        PacketReader reader
    )
    {
        for (int i = 0; i < Count; i++)
        {
            ssrcs[i] =
                reader.ReadUInt32();
        }

        // Only the reason is guarded: a failure here is logged and swallowed, leaving Reason
        // unchanged while the SSRCs already read stay.
        try
        {
            using (
                var mem =
                PluginHostHolder.
                Host.
                CreateBytesMemoryManager(
                    16 * 1024 * 1024, 512 * 1024
                )
            )
            {
                // This local shadows the length field, and because it is a byte the reason is
                // capped at 255 bytes.
                byte length = reader.ReadByte();
                using (IReferencedBytes buffer = mem.CreateReferencedBytes(length))
                {
                    reader.Read(buffer.Buffer, buffer.Offset, buffer.Length);

                    Reason =
                        Encoding.UTF8.GetString(buffer.Buffer, buffer.Offset, buffer.Length);
                }
            }
        }
        catch (Exception exc)
        {
            LogFacade.
                LogExceptionMessage(
                        exc, "Error in filling RTCP Bye Packet"
                );
        }
    }
}
