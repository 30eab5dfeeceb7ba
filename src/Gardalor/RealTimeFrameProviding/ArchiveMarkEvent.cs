using System;
using System.Runtime.InteropServices;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An operator's mark on a channel's archive: its name, text, author, category and priority,
    /// raised by the archive-mark commands and hidden from groups without archive-mark access.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Guid("A73AEC0E-28F0-4190-8362-877741B7923B")]
    public class ArchiveMarkEvent : RawEvent
    {
        public ArchiveMarkEvent(DateTime timestamp, Guid id, string name, string info, string userName, Guid categoryId, int priority)
        {
            EventTime = timestamp;
            Id = id;
            Name = name;
            Info = info;
            UserName = userName;
            CategoryId = categoryId;
            Priority = priority;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
        public string UserName { get; set; }
        public Guid CategoryId { get; set; }
        public int Priority { get; set; }
    }
}
