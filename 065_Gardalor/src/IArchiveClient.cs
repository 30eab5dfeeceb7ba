using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor.Archiving;

/// <summary>
/// The intervals the channels have records in, asked of the servers that keep their archives.
/// </summary>
public interface IArchiveClient
{
    Task<List<ArchiveDateTimeInterval>> GetArchiveIntervalsAsync(List<Guid> channelIds, DateTime start, DateTime end);
}
