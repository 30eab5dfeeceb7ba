/*
 * Names the text commands for the device, lists fixed packet sizes, and reads the device's text
 * answer. HeaderReader skips whole packets until one of the wanted kind arrives, checks its
 * header, then reads and decodes its ASCII payload.
 */
using Basic;
using Basic.Exceptions;
using System.Net.Sockets;
using System;
using System.Text;
using Basic.Serialization.Binary;
using Basic.Parsing.TransportLevel;
using Basic.Data;
using Basic.Delegation;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Utils.Structure;
using Basic.Utils.Time;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

/// <summary>
/// Названия команд устройству.
/// </summary>
public class CameraTcpCommands
{
    /// <summary>
    /// Тип Claim.
    /// </summary>
    public const string ClaimCommand = "Claim";
    /// <summary>
    /// Тип Start.
    /// </summary>
    public const string StartCommand = "Start";
    /// <summary>
    /// Тип Pause.
    /// </summary>
    public const string PauseCommand = "Pause";
    /// <summary>
    /// Тип Locate.
    /// </summary>
    public const string LocateCommand = "Locate";
    /// <summary>
    /// Тип Continue.
    /// </summary>
    public const string ContinueCommand = "Continue";
}

public class CameraTcpPacketSizes
{
    public const Int32 FirstPacketSize = 1424;
    public const Int32 SecondPacketSize = 1420;
    public const Int32 ThirdPacketSize = 1440;
}

internal class HeaderReader : DvripClient
{
    public HeaderReader(NetworkStream stream, Int32 offset = 0)
      : base(stream, offset)
    {
       
    }
    /// <summary>
    /// Each packet is a fixed-size header followed by ValueD payload bytes. Packets whose ShortB
    /// differs from a have their payload read into the buffer and dropped, so reading stays aligned
    /// on the next header.
    /// </summary>
    public String ReadAsciiResponse(Int32 a)
    {
        CameraRawFrameHeader head;
        do
        {
            StreamHelper.ReadFully(this.Connection, this.PacketBuffer, 0, HeaderDeserializer.UnmanagedSize);
            head = HeaderDeserializer.Deserialize(this.PacketBuffer);
            if (head.ShortB != a && head.ValueD > 0)
            {
                // The buffer only grows, to the largest payload seen so far.
                if (this.PacketBuffer.Length < head.ValueD)
                {
                    this.PacketBuffer = new Byte[head.ValueD];
                }
                StreamHelper.ReadFully(this.Connection, this.PacketBuffer, 0, head.ValueD);
            }
        } while (head.ShortB != a);

        // Checked only on the matching packet; skipped packets are not checked.
        if(head.ValueA != 0x1FF) //255 1(1FF)
        {
            throw new ProtocolValidationException("Получен неверный заголовок от устройства");
        }
        if(head.ValueD < 0)
        {
            throw new ProtocolValidationException("Получен неверный размер пакета");
        }
        if (this.PacketBuffer.Length < head.ValueD)
        {
            this.PacketBuffer = new Byte[head.ValueD];
        }

        StreamHelper.ReadFully(this.Connection, this.PacketBuffer, 0, head.ValueD);
        // Only the first ValueD bytes are decoded, since the buffer can be longer after an
        // earlier, larger packet.
        string str = Encoding.ASCII.GetString(this.PacketBuffer, 0, head.ValueD);
        AddMessageToLog(str);
        return str;
    }

    // Used by ReadAsciiResponse: the device's answer goes to the debug log.
    private static void AddMessageToLog(String message)
    {
        LogFacade.LogDebugMessage(message);
    }
}
