using System;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 27, part pipe17: the web-socket frame serializer (081 RawFrameSerializer.cs, the class
    // WebSocketRawFrameSerializer) that the analytics pipe sends a channel's frames with: header, the wrapper through the
    // common BinarySerializer, the frame's bytes apart, the camera id; read back as the receiving side does.
    public class Pipe17Tests
    {
        [Fact]
        public void FrameSerializedIsReadBackWithItsCameraBytesAndPlace()
        {
            var bytes = new byte[] { 9, 0, 0, 0, 1, 0x65, 1, 2, 3, 4, 8 };
            var frame = new RawH264IFrame(new ByteArrayReference(bytes).CreateSubReferencedBytes(1, 9)) { TimeStamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            var wrapper = new RawFrameWrapper(frame) { Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 7 } };
            var cameraId = Guid.NewGuid();

            var data = WebSocketRawFrameSerializer.Serialize(wrapper, cameraId);
            var read = WebSocketRawFrameSerializer.Deserialize(data);

            Assert.Equal(cameraId, read.Item1);
            var readFrame = Assert.IsType<RawH264IFrame>(read.Item2);
            Assert.Equal(frame.TimeStamp, readFrame.TimeStamp);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3, 4 }, ((ByteArrayReference)readFrame.UndecodedRefData).ReferencedArray());
        }

        [Fact]
        public void DataWithoutTheFrameHeaderIsRefused()
        {
            var data = WebSocketRawFrameSerializer.Serialize(new RawFrameWrapper(new RawH264PFrame(new ByteArrayReference(new byte[] { 1, 2 }))), Guid.NewGuid());
            data[0] = 0;
            Assert.Throws<Exception>(() => WebSocketRawFrameSerializer.Deserialize(data));
        }

        [Fact]
        public void ALengthBeyondTheDataIsRefused()
        {
            var data = WebSocketRawFrameSerializer.Serialize(new RawFrameWrapper(new RawH264PFrame(new ByteArrayReference(new byte[] { 1, 2 }))), Guid.NewGuid());
            // The 4-byte length stands before the 2 bytes and the 16-byte camera id.
            BitConverter.GetBytes(1000).CopyTo(data, data.Length - 22);
            Assert.Throws<Exception>(() => WebSocketRawFrameSerializer.Deserialize(data));
        }
    }
}
