using System;

namespace Gardalor.Archiving.InteractiveSearch
{
    /// <summary>
    /// An example object of an indexator search: its stored index (the bytes a frame part's link holds), the channel
    /// and time it was seen at, and how it was chosen (drawn by hand, or one of the examples a cross-camera search
    /// started from).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class IndexatorPattern
    {
        public IndexatorPattern(byte[] index)
        {
            Index = index;
        }

        public byte[] Index { get; private set; }

        public Guid ChannelId { get; set; }

        public DateTime TimeStamp { get; set; }

        public bool IsStartedCrossCameraPatterns { get; set; }

        public bool IsDrawnManually { get; set; }

        /// <summary>The index read back from its bytes; null when there are none or their format is not registered.</summary>
        public AbstractIndex GetDeserializedIndex()
        {
            return IndexSerializer.GetInstance().Deserialize(Index);
        }
    }
}
