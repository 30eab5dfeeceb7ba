using System;

using Gardalor;

/// <summary>
/// The frame-info and byte-access members of the view, read from the shared frame as its other members are.
/// </summary>
partial class SharedFrameView
{
    public DateTime TimeStamp
    {
        get { return _vFrame.TimeStamp; }
    }

    public Guid SourceId
    {
        get { return _vFrame.SourceId; }
    }

    public bool IsKeyFrame
    {
        get { return IsCompressed; }
    }

    public DateTime ReceivedTime
    {
        get { return _vFrame.ReceivedTime; }
    }

    public bool HasDependencies
    {
        get { return FrameFormatHelper.HasDependencies(_vFrame.EncodingFormat); }
    }

    public int DependenciesCount
    {
        get { return _vFrame.DependenciesCount; }
    }

    public int Sequence
    {
        get { return (int)_vFrame.id.NumInSeq; }
    }

    public byte[] ToBytes()
    {
        return Data;
    }

    public byte[] GetDecodedData()
    {
        return Data;
    }

    public int GetWidth()
    {
        return Width;
    }

    public int GetHeight()
    {
        return Height;
    }

    public int GetStride()
    {
        return Stride;
    }
}
