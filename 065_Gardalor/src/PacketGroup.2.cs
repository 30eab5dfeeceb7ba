/*
 * Collects the packet buffers of one group id, holding the result of CreateReferencedCopy for each
 * part rather than the caller's buffer. AddPart ignores parts with another group id and any part
 * beyond ExpectedParts. Because parts carry no index, a repeated part counts as a new one.
 * CopyParts returns further referenced copies, which the caller owns, and Dispose releases the
 * held copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;

public class PacketGroup : IDisposable
{
    private readonly List<IReferencedBytes> _parts;

    public int GroupId;

    public int ExpectedParts;

    public int ReceivedParts;

    public bool IsComplete
    {
        get { return ReceivedParts == ExpectedParts; }
    }

    public int TotalSize
    {
        get { return _parts.Sum(x => x.Length); }
    }

    public IReferencedBytes[] CopyParts()
    {
        IReferencedBytes[] copies = new IReferencedBytes[_parts.Count];
        for (int i = 0; i < _parts.Count; i++)
        {
            copies[i] = (IReferencedBytes)((IReferencedData)_parts[i]).CreateReferencedCopy();
        }
        return copies;
    }

    /// <summary>
    /// ReceivedParts starts at 1 for the first part, so an expected count of 1 is complete at once,
    /// while 0 is never complete and accepts no parts.
    /// </summary>
    public PacketGroup(int groupId, int expectedParts, IReferencedBytes firstPart)
    {
        GroupId = groupId;
        ExpectedParts = expectedParts;
        ReceivedParts = 1;
        _parts = new List<IReferencedBytes>
        {
            (IReferencedBytes)((IReferencedData)firstPart).CreateReferencedCopy()
        };
    }

    public void AddPart(int groupId, IReferencedBytes part)
    {
        if (ReceivedParts < ExpectedParts && groupId == GroupId)
        {
            _parts.Add((IReferencedBytes)((IReferencedData)part).CreateReferencedCopy());
            ReceivedParts++;
        }
    }

    public void Dispose()
    {
        _parts.ForEach(x => ((IDisposable)x).Dispose());
        _parts.Clear();
    }
}
