/*
 * Tracks a last date and a list of time intervals, and reads and writes its state as a raw byte
 * array.
 */
using System;
using System.Collections.Generic;

internal interface IDateStateStore
{
    void SetLastDate(DateTime date);
    List<IArchiveTimeRange> GetDates();
    void AddInterval(IArchiveTimeRange interval);
    byte[] ReadState();
    void WriteState(byte[] state);
}
