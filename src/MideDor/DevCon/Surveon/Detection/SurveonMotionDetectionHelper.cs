using System;
using System.Windows;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Surveon.Detection
{
    /// <summary>
    /// The H.264 frame builder of the motion stream: each SEI unit goes to OnFrame.
    /// </summary>
    public class TCPClient : H264FrameBuilder
    {
        public Action<ByteDataChunk> OnFrame;

        public TCPClient(Gardalor.IBytesMemoryManager memoryManager)
            : base(memoryManager)
        { }

        protected override void OnSeiReceived(byte[] buffer, int offset, int count)
        {
            if (OnFrame != null)
                OnFrame(new ByteDataChunk { Buffer = buffer, BeginOffset = offset, Length = count });
        }
    }

    /// <summary>
    /// The MPEG-4 frame parser of the motion stream: each user data unit goes to OnFrame.
    /// </summary>
    public class SurveonUserDataReader : Mpeg4FrameParser
    {
        public Action<ByteDataChunk> OnFrame;

        public SurveonUserDataReader(Gardalor.IBytesMemoryManager memoryManager)
            : base(memoryManager)
        { }

        protected override void OnUserData(byte[] buffer, int offset, int size)
        {
            if (OnFrame != null)
                OnFrame(new ByteDataChunk { Buffer = buffer, BeginOffset = offset, Length = size });
        }
    }
}
