/*
 * Adds a TCP control channel to an AudioVideoStream and turns received media packets into H.264
 * frames. OpenStream first connects to Host on ControlPort, sends the ASCII Basic-auth login and
 * reads a short reply. It then starts a background thread that writes the 12-byte
 * getTimestampCommand every 3 seconds. Incoming packets lose a 4-byte prefix (except the first),
 * go through Splitter, are cut at H.264 start codes and pushed to Dispatcher. CloseStream stops
 * the thread and closes the control stream before closing the base stream. ControlPort starts at
 * 0, so a subclass must set it before OpenStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Net.Sockets;

using Basic;
using Basic.Deprecated;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Checksums;
using Basic.Utils.String;
using GardalorSdk.Interfaces.VideoStreamProviding;
using GardalorSdk.Server.VideoStreamProviding;

public abstract class FrameKeepAliveStreamBase : AudioVideoStream
{
    /// <summary>
    /// CloseStream closes ControlStream only when this is non-null, that is, only after a handshake
    /// has succeeded.
    /// </summary>
    protected Thread KeepAliveThread = null;
    protected Stream ControlStream = null;
    protected int ControlPort = 0;
    /// <summary>
    /// Volatile so the keep-alive thread sees the flag that CloseStream sets from another thread;
    /// it is reset to false before each new thread starts.
    /// </summary>
    protected volatile bool StopRequested = false;

    public FrameKeepAliveStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream()
    {
        // The control handshake runs before the media stream; if it throws, base.OpenStream is
        // never reached and the exception propagates.
        OpenControlConnection();
        return base.OpenStream();
    }

    protected override void CloseStream()
    {
        try
        {
            if (KeepAliveThread != null)
            {
                // The flag is set before StopThread so the loop exits at its next check.
                StopRequested = true;
                ThreadHelper.StopThread(KeepAliveThread);

                if (ControlStream != null)
                {
                    ControlStream.Close();
                    ControlStream = null;
                }
            }
        }
        catch (Exception)
        {
        }

        base.CloseStream();
    }

    /// <summary>
    /// Incremented only while zero, so it holds only 0 or 1 and marks whether the first packet has
    /// been seen.
    /// </summary>
    private int ReceivedPacketCount = 0;

    protected override void OnStreamReceived(byte[] data, bool marker)
    {
        // A null or empty packet resets Splitter and is otherwise dropped.
        if (data == null || data.Length == 0)
        {
            Splitter.Reset();
            return;
        }

        byte[] payload;

        // After the first packet, 4 leading bytes are stripped: a 1404-byte packet yields a
        // 1400-byte payload. A later packet shorter than 4 bytes would give a negative array
        // length, which throws.
        if (ReceivedPacketCount > 0)
        {
            payload = new byte[data.Length - 4];
            Buffer.BlockCopy(data, 4, payload, 0, payload.Length);
        }
        else
        {
            ReceivedPacketCount++;
            payload = new byte[data.Length];
            Buffer.BlockCopy(data, 0, payload, 0, payload.Length);
        }

        // Only a non-null result from Splitter is split into frames and dispatched.
        byte[] frameData = Splitter.Depacketize(payload, marker);

        if (frameData != null)
        {
            // Pieces are cut at the H.264 start codes and null or empty ones are skipped;
            // FrameIndex goes by ref so Dispatcher can advance it per frame.
            List<byte[]> frames = FrameSplitter2.Split(frameData, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

            foreach (byte[] b in frames)
            {
                if (b != null && b.Length > 0)
                    Dispatcher.Push(b, 0, b.Length, StreamId, ref FrameIndex);
            }
        }
    }

    private void OpenControlConnection()
    {
        TcpClient tcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        try
        {
            tcpClient.Connect(Host, ControlPort);

            ControlStream = tcpClient.GetStream();

            Byte[] responseBuffer = new Byte[1024];
            // Only up to 9 reply bytes are read and their content is not inspected, so the
            // handshake fails only if connect, write or read throws.
            Byte[] authBytes = System.Text.Encoding.ASCII.GetBytes(BasicAuthEncoder.Encode(conParams.Login, conParams.Password));
            // Send the message to the connected TcpServer. 
            ControlStream.Write(authBytes, 0, authBytes.Length);

            Int32 bytesRead = ControlStream.Read(responseBuffer, 0, 9);
        }
        catch (Exception)
        {
            // The socket is closed and ControlStream cleared so CloseStream has nothing stale to
            // close; rethrowing aborts OpenStream.
            tcpClient.Close();
            ControlStream = null;
            throw;
        }

        StopRequested = false;
        KeepAliveThread = new Thread(KeepAliveLoop);
        // A background thread does not keep the process alive.
        KeepAliveThread.IsBackground = true;
        KeepAliveThread.Start();
    }

    private void KeepAliveLoop()
    {
        // The command bytes are sent unchanged each cycle; up to 32 reply bytes are read into
        // readBuffer and not used further.
        byte[] getTimestampCommand = new byte[] { 0x47, 0x45, 0x54, 0x54, 0x49, 0x4d, 0x45, 0x53, 0x54, 0x41, 0x4d, 0x50 };
        byte[] readBuffer = new byte[1024];
        int readCount = 0;

        try
        {
            while (!StopRequested)
            {
                // The sleep comes first, so the first command goes out 3 seconds after the
                // handshake, and StopRequested is checked only between cycles.
                ThreadHelper.Sleep(3000);
                ControlStream.Write(getTimestampCommand, 0, getTimestampCommand.Length);
                readCount = ControlStream.Read(readBuffer, 0, 32);
            }
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
