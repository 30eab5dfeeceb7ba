/*
 * Adds a control channel to an HttpCameraStream and shares it among instances with the same
 * StreamGuid through SubStreamExchangePlace. Connect authenticates on ControlPort and registers
 * the stream under StreamGuid unless one is already there. It then starts a thread that sends the
 * 12-byte getTimestampCommand over the registered stream every 3 seconds, under its SyncRoot lock.
 * Disconnect closes and clears the shared stream under that lock, stops the thread, drops the
 * registration and disconnects the base.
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
using Basic.Utils.String;

public abstract class RegisteredKeepAliveStreamBase : HttpCameraStream
{
    protected Thread KeepAliveThread = null;
    protected Stream ControlStream = null;
    protected int ControlPort = 0;
    protected volatile bool StopRequested = false;

    public RegisteredKeepAliveStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        OpenControlConnection();
        return base.Connect();
    }

    protected override void Disconnect()
    {
        if (KeepAliveThread != null)
        {
            // Closing, nulling and setting StopRequested all happen under SyncRoot. The loop
            // checks for null under the same lock, so it does not write after the close. If no
            // entry exists, StopRequested is not set and stopping relies on StopThread alone.
            SharedControlStream sharedStream = SubStreamExchangePlace<Guid, SharedControlStream>.GetItem(StreamGuid);
            if (sharedStream != null)
            {
                lock (sharedStream.SyncRoot)
                {
                    sharedStream.Stream.Close();
                    sharedStream.Stream = null;
                    StopRequested = true;
                }
            }
            ThreadHelper.StopThread(KeepAliveThread);
        }
        // Removal runs whether or not a keep-alive thread was started.
        SubStreamExchangePlace<Guid, SharedControlStream>.RemoveIfExists(StreamGuid);
        base.Disconnect();
    }

    private void OpenControlConnection()
    {
        TcpClient tcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        try
        {
            tcpClient.Connect(Host, ControlPort);

            ControlStream = tcpClient.GetStream();

            Byte[] responseBuffer = new Byte[1024];
            Byte[] authBytes = System.Text.Encoding.ASCII.GetBytes(BasicAuthEncoder.Encode(conParams.Login, conParams.Password));
            // Send the message to the connected TcpServer. 
            ControlStream.Write(authBytes, 0, authBytes.Length);

            // Up to 9 reply bytes are read and not inspected.
            Int32 bytesRead = ControlStream.Read(responseBuffer, 0, 9);
        }
        catch
        {
            // The socket is closed and the exception rethrown, so Connect fails before
            // base.Connect.
            tcpClient.Close();
            throw;
        }
        
        // If an entry already exists under StreamGuid, it is kept; the registered stream then
        // differs from the new one, so the new socket is closed and only the shared stream is
        // used.
        SubStreamExchangePlace<Guid, SharedControlStream>.AddIfNotExists(StreamGuid, new SharedControlStream(ControlStream));
        SharedControlStream registered = SubStreamExchangePlace<Guid, SharedControlStream>.GetItem(StreamGuid);
        if (registered != null && registered.Stream != ControlStream)
        {
            tcpClient.Close();
        }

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

        // Each instance runs its own loop, so two streams on one StreamGuid send two commands
        // every 3 seconds over the shared stream.
        while (!StopRequested)
        {
            ThreadHelper.Sleep(3000);
            SharedControlStream sharedStream = SubStreamExchangePlace<Guid, SharedControlStream>.GetItem(StreamGuid);
            if (sharedStream != null)
            {
                lock (sharedStream.SyncRoot)
                {
                    if (sharedStream.Stream == null)
                    {
                        // Continuing leaves the lock and returns to the StopRequested check; after
                        // Disconnect this ends the loop, because the flag was set with the null.
                        continue;
                    }
                    // An exception from write or read is not caught here and ends the thread.
                    sharedStream.Stream.Write(getTimestampCommand, 0, getTimestampCommand.Length);
                    readCount = sharedStream.Stream.Read(readBuffer, 0, 32);
                }
            }
        }
    }
}
