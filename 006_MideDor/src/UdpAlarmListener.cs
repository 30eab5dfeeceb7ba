/*
 * Turns UDP alarm datagrams into input-signal pulses. The constructor takes the first address the
 * local host resolves to and port 30004. PlaybackLoop opens a client there, blocks receiving
 * datagrams, and reads the quoted AlarmSourceId field from ASCII text. It then raises that input
 * high, waits three seconds and lowers it. OpenStream only sets the listening flag, while
 * ClearSources clears it and closes the client that the loop shares.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Helpers;
using MacroscopSDK;

using Gardalor.RealTimeFrameProviding;

using Basic.Devices.ConnectionResources;
using Basic.Devices.Service;
using Basic.Devices.Service.AlarmInput;
using Basic.Devices.Service.Controller;
using Basic.Devices.Service.CustomMixed;
using Basic.Devices.Service.Events;
using Basic.Devices.Service.IO;
using Basic.Devices.Service.PTZ;
using Basic.Devices.Service.Relay;
using Basic.Devices.Service.Velocity;
using Basic.Devices.Service.Video;
using Basic.TaggedParameters;
using Basic.Logging;

public class UdpAlarmListener : FrameProviderBase3
{
    protected UdpClient client; //UDPClient для события
    protected int port; //Номер порта, по умолчанию 30004 из документации
    protected String localAddress; //IP-адрес компьютера к которому подключены видеокамеры
    protected IPEndPoint endPoint = null;

    public UdpAlarmListener(ConnectionParameters conParams, SubStreamParameters subParams):base (conParams, subParams)
    {
        System.Net.IPHostEntry localhost = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
        localAddress = localhost.AddressList[0].ToString();
        port = 30004;
        
        endPoint = new IPEndPoint(IPAddress.Parse(localAddress), port);
    }
    /// <summary>
    /// Volatile so a change made by ClearSources on another thread is seen by the loop.
    /// </summary>
    private volatile bool isListening = false;
    /// <summary>
    /// Opens nothing; the socket is created in PlaybackLoop.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        return this.isListening = true;
    }
    protected override void ClearSources()
    {
        // The loop checks this flag only after Receive returns, so closing the client below is
        // what interrupts a blocked wait.
        this.isListening = false;
        if (client != null)
        {
            this.client.Close();
            this.client = null;
        }
    }
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
    	IPEndPoint remoteEndPoint = null;
        this.client = UdpClientFactory.Create(endPoint.Address.ToString(), endPoint.Port, this.IsNarrow, true, false, false);


        while (this.isListening && !cancellationToken.IsCancellationRequested)
        {
            // Blocks until a datagram arrives; the sender's endpoint is filled in but not used
            // afterwards.
            byte[] buffer = client.Receive(ref remoteEndPoint);
            if (buffer != null && buffer.Length > 0)
            {
                string receivedStr = System.Text.ASCIIEncoding.ASCII.GetString(buffer, 0, buffer.Length);
                String alarmSourceId = TextParser.GetFieldValue(receivedStr, "AlarmSourceId=", new char[] { '"' }, new char[] { '"' });
                this.OnInputSignalLevelChanged((ToAlarmIndex(alarmSourceId)), 1);
                // The pause holds this thread, so datagrams arriving during a pulse are handled
                // only after it ends.
                System.Threading.Thread.Sleep(3000);
                this.OnInputSignalLevelChanged((ToAlarmIndex(alarmSourceId)), 0);
            }
        }
    }
    /// <summary>
    /// TryParse leaves 0 on failure, so a missing or non-numeric id gives -1, while "3" gives 2.
    /// </summary>
    private int ToAlarmIndex(String strValue){
        int intValue;
        int.TryParse(strValue, out intValue);
        return (intValue - 1);
    }
}
