/*
 * Packs a raw frame and its camera id into one byte array and reads them back. The layout is a
 * fixed four-byte marker, the serialized frame wrapper, a four-byte length, that many reference
 * bytes and the camera's sixteen-byte GUID. Deserialize reads the fields in the same order that
 * Serialize writes them.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using System;
using System.IO;
using System.Linq;

static class WebSocketRawFrameSerializer
{
  private const int GuidLength = 16;

  public static readonly byte[] FrameHeader = new byte[] { 7, 7, 7, 7 };

  public static byte[] Serialize(RawFrameWrapper rawFrame, Guid cameraId)
  {
    using (var ms = new MemoryStream())
    {
      ms.Write(FrameHeader, 0, FrameHeader.Length);

      var binder = new TypeNameAssemblyExcludingSerializationBinder();

      ObjectSerializer.Serialize(ms, rawFrame, binder);

      // Write ref data
      byte[] result = rawFrame.UndecodedRefData.Buffer;
      int resultLength = rawFrame.UndecodedRefData.Length;
      int resultOffset = rawFrame.UndecodedRefData.Offset;

      // The length is written in machine byte order, so both ends must share endianness; for
      // example, 1000 reference bytes give four length bytes followed by 1000 data bytes.
      var b2 = BitConverter.GetBytes(resultLength);

      ms.Write(b2, 0, b2.Length);
      ms.Write(result, resultOffset, resultLength);

      var b3 = cameraId.ToByteArray();

      ms.Write(b3, 0, b3.Length);

      return ms.ToArray();
    }
  }

  public static Tuple<Guid, RawFrame> Deserialize(byte[] data)
  {
    using (var ms = new MemoryStream(data))
    {
      var header = new byte[FrameHeader.Length];
      ms.Read(header, 0, FrameHeader.Length);

      if (!header.SequenceEqual(FrameHeader))
        throw new Exception("Неправильный хедер кадра (E82A19FE-1D44-4493-97C4-E452C5736111)");

      var binder = new TypeNameAssemblyExcludingSerializationBinder();

      var rawFrame = ObjectSerializer.Deserialize<RawFrameWrapper>(ms, binder);

      var b1 = new byte[4];
      ms.Read(b1, 0, b1.Length);
      var length = BitConverter.ToInt32(b1, 0);

      // Rejects a negative length or one larger than the bytes left, so the read below stays
      // inside the data.
      if (length < 0 || length > ms.Length - ms.Position)
        throw new Exception("Неправильная длина данных кадра");

      var refData = new byte[length];
      ms.Read(refData, 0, length);

      rawFrame.UndecodedRefData = new ReferencedBytesAdapter(new ReusableArray<byte>(refData));

      var b2 = new byte[GuidLength];
      ms.Read(b2, 0, b2.Length);
      var cameraId = new Guid(b2);

      // Only the inner frame is returned; the wrapper is dropped once its reference bytes are set.
      return Tuple.Create(cameraId, rawFrame.Frame);
    }
  }
}
