/*
 * Immutable event data holding a channel number and whether that channel's video signal is
 * present; both values are set once, in the constructor, through private setters.
 */
using System;

/// <summary>
/// Состояние видеосигнала канала регистратора
/// </summary>
internal class ChannelConnectionEventArgs : EventArgs
{
    private int _channelNumber;
    private bool _isConnected;

    public ChannelConnectionEventArgs(int channelNumber, bool isConnected)
    {
        ChannelNumber = channelNumber;
        IsConnected = isConnected;
    }

    public int ChannelNumber
    {
        get { return _channelNumber; }
        private set { _channelNumber = value; }
    }

    public bool IsConnected
    {
        get { return _isConnected; }
        private set { _isConnected = value; }
    }
}
