/*
 * Pairs a one-byte channel number with the callback that receives that channel's raw bytes.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Windows;


public class ChannelCallback 
{
    public byte Channel;
    public Action<Byte[]> Callback;

    public ChannelCallback(Action<Byte[]> ac, byte type)
    {
        Callback = ac;
        Channel = type;
    }
}
