/*
 * Collects the packets that share one group id until the expected number has arrived, forming one
 * candidate video frame. The constructor takes the first packet, AddPayload appends later ones,
 * and IsComplete compares the counts. Dispose releases every stored payload. Payloads are kept in
 * arrival order, not sorted by any packet index.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Linq;

//###########################################################################
/// <summary>
/// Кандидат на видеокадр.
/// </summary>
public class PacketGroup : IDisposable
{
    private readonly List<IReferencedBytes> _payloads;


    /// <summary>
    /// Id кадра.
    /// </summary>
    public int GroupId;

    /// <summary>
    /// Общее кол-во пакетов.
    /// </summary>
    public int ExpectedCount;

    /// <summary>
    /// Количество полученных на текущей момент пакетов.
    /// </summary>
    public int ReceivedCount;

    //###########################################################################
    /// <summary>
    /// Является ли кадр полным.
    /// </summary>
    public bool IsComplete
    {
        get
        {
            // Example: a group with ExpectedCount 3 is complete after the constructor and two
            // accepted AddPayload calls. With ExpectedCount 1, the group is complete from the
            // start.
            return ReceivedCount == ExpectedCount;
        }
    }

    //###########################################################################
    /// <summary>
    /// Суммарная длина кадра в байтах.
    /// </summary>
    public int TotalLength
    {
        get
        {
            // Sums the lengths of the payloads stored so far, so an incomplete group reports only
            // what has arrived.
            return _payloads.Sum(x => x.Length);
        }
    }

    //###########################################################################
    /// <summary>
    /// Делает копии всех пакетов.
    /// </summary>
    public IReferencedBytes[] GetPayloadCopies()
    {
        IReferencedBytes[] result = new IReferencedBytes[_payloads.Count];

        for (int x = 0; x < _payloads.Count; x++)
        {
            // Each entry is a new CreateReferencedCopy of the stored payload, and the array is
            // separate from the internal list.
            result[x] = (IReferencedBytes)_payloads[x].CreateReferencedCopy();
        }

        return result;
    }

    //###########################################################################
    public PacketGroup(int groupId, int expectedCount, IReferencedBytes payload)
    {
        GroupId = groupId;
        ExpectedCount = expectedCount;
        // The payload passed to the constructor counts as the first received packet.
        ReceivedCount = 1;

        _payloads = new List<IReferencedBytes> { (IReferencedBytes)payload.CreateReferencedCopy() };
    }

    //###########################################################################
    public void AddPayload(int groupId, IReferencedBytes payload)
    {
        // Packets beyond ExpectedCount, or with another group id, are silently ignored and do not
        // change ReceivedCount.
        if (ReceivedCount < ExpectedCount && groupId == GroupId)
        {
            _payloads.Add((IReferencedBytes)payload.CreateReferencedCopy());
            ReceivedCount++;
        }
    }

    //###########################################################################
    public void Dispose()
    {
        _payloads.ForEach(x => x.Dispose());
        _payloads.Clear();
    }
}
