/*
 * Holds a stream type, a payload and three one-byte command arrays; each constructed instance
 * replaces the static Current, so Current refers to the most recently created StreamContext, typed
 * as Object.
 */
using System;
using Newtonsoft.Json.Linq;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using System.Windows;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;

public class StreamContext
{
    public static Object Current
    {
        get
        {
            return currentInstance;
        }
    }

    private static Object currentInstance;

    //! Команды для Дахуа.
    public VdgStreamType StreamType;
    public Byte[] Payload;
    public Byte[] PingCommand = new Byte[] { 0x05 };
    public Byte[] ProbeCommand = new Byte[] { 0x00 };
    public Byte[] CloseCommand = new Byte[] { 0x06 };

    public StreamContext()
    {
        currentInstance = this;
    }
}
