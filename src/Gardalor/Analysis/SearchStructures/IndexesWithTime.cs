using System;
using System.Collections.Generic;

namespace Gardalor.Analysis.SearchStructures
{
    /// <summary>
    /// The indexes an object got in the structure, with the object's id, time and channel, as
    /// AsyncStructureBuilder hands them back (the counterpart of ObjectWithTime on the way in).
    /// </summary>
    internal struct IndexesWithTime
    {
        public List<int> Indexes;
        public Guid Id;
        public DateTime TimeStamp;
        public Guid ChannelId;
    }
}
