/*
 * Gives a StreamProviderBase3 connection the same control-channel keep-alive. OpenConnection
 * authenticates on ControlPort and starts a thread that sends the 12-byte getTimestampCommand
 * every 3 seconds, then opens the base connection. Every received packet goes to RawDataSink
 * without its first 4 bytes. CloseConnection stops the thread, then closes the control stream,
 * then the base connection.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Net.Sockets;

using Basic;
using Basic.Deprecated;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Checksums;
using Basic.Utils.String;
using GardalorSdk.Interfaces.VideoStreamProviding;
using GardalorSdk.Server.VideoStreamProviding;

public abstract class KeepAliveStreamBase : StreamProviderBase3
{
    protected Thread KeepAliveThread = null;
    protected Stream ControlStream = null;
    protected int ControlPort = 0;
    protected volatile bool StopRequested = false;

    public KeepAliveStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenConnection()
    {
        OpenControlConnection();
        return base.OpenConnection();
    }

    /// <summary>
    /// Unlike the frame variant, the first packet is stripped too; there is no reassembly here.
    /// </summary>
    protected override void OnStreamReceived(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // A 1404-byte packet pushes 1400 bytes starting at offset 4.
        RawDataSink.Push(data, 4, data.Length - 4);
    }

    protected override void CloseConnection()
    {
        try
        {
            if (KeepAliveThread != null)
            {
                StopRequested = true;
                ThreadHelper.StopThread(KeepAliveThread);
            }

            // The control stream is closed whenever it exists, independent of the thread check
            // above.
            if (ControlStream != null)
            {
                ControlStream.Close();
                ControlStream = null;
            }
        }
        catch (Exception)
        {
        }

        base.CloseConnection();
    }

    private void OpenControlConnection()
    {
        TcpClient tcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        // Any failure in the handshake propagates out of OpenConnection before base.OpenConnection
        // runs.
        tcpClient.Connect(Host, ControlPort);

        ControlStream = tcpClient.GetStream();

        Byte[] responseBuffer = new Byte[1024];
        Byte[] authBytes = System.Text.Encoding.ASCII.GetBytes(BasicAuthEncoder.Encode(conParams.Login, conParams.Password));
        // Send the message to the connected TcpServer. 
        ControlStream.Write(authBytes, 0, authBytes.Length);

        // Up to 9 reply bytes are read; their content is not inspected.
        Int32 bytesRead = ControlStream.Read(responseBuffer, 0, 9);

        StopRequested = false;
        KeepAliveThread = new Thread(KeepAliveLoop);
        KeepAliveThread.IsBackground = true;
        KeepAliveThread.Start();
    }

    private void KeepAliveLoop()
    {
        byte[] getTimestampCommand = new byte[] { 0x47, 0x45, 0x54, 0x54, 0x49, 0x4d, 0x45, 0x53, 0x54, 0x41, 0x4d, 0x50 };
        byte[] readBuffer = new byte[1024];
        int readCount = 0;

        // StopRequested is checked only after each 3-second sleep. Any exception from write or
        // read ends the thread through the return below.
        while (!StopRequested)
        {
            ThreadHelper.Sleep(3000);
            try
            {
                ControlStream.Write(getTimestampCommand, 0, getTimestampCommand.Length);
                readCount = ControlStream.Read(readBuffer, 0, 32);
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
