using System;

namespace Basic.Parsing.TransportLevel.Custom
{
    [Serializable]
    public abstract class CustomHeaderBase
    {
        public int ChannelIndex { get; protected set; }

        /// <summary>
        /// Устарело от 03.12.2014, оставлено для совместимости. Используй поле Signature
        /// </summary>
        [Obsolete("Устарело от 03.12.2014, оставлено для совместимости. Используй поле Signature", false)]
        public byte[] HeaderId { get; protected set; }

        public int HeaderLength { get; protected set; }
        public int PayloadLength { get; protected set; }

        public int PacketLength { get; protected set; }

        public bool IsFirstPacketInFrame { get; protected set; }

        public int FrameLength { get; protected set; }

        public uint FrameIndex { get; protected set; }

        public abstract int MinRecievedBytes { get; }

        public abstract byte[] Signature { get; }

        public void Initialize(byte[] buff, int offset)
        {
            // Resetting first means a subclass that fills only some fields never leaves values
            // from the previous packet behind.
            CleanHeader();
            _Initialize(buff, offset);
        }

        public abstract bool IsCorrect();

        /// <summary>
        /// Implementations read the header starting at offset; callers should supply at least
        /// MinRecievedBytes bytes from there.
        /// </summary>
        protected abstract void _Initialize(byte[] buff, int offset);

        /// <summary>
        /// Overrides that add their own fields should call this base version so the shared fields
        /// are still zeroed.
        /// </summary>
        protected virtual void CleanHeader()
        {
            ChannelIndex = 0;
            HeaderId = null;
            HeaderLength = 0;
            PayloadLength = 0;
            PacketLength = 0;
            IsFirstPacketInFrame = false;
            FrameLength = 0;
            FrameIndex = 0;
        }
    }
}
