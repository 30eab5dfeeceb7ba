/*
 * Base for MJPEG sub-streams: it splits the response stream into JPEG frames and looks in each
 * frame for an application segment that carries motion data. It then publishes each frame that
 * starts with a JPEG start marker. Motion zones from the segment reach a MotionFrameBuilder only
 * when camera motion detection is enabled. Derived classes must set frameWidth and frameHeight
 * before Initialize builds that builder.
 */
using System;
using System.Collections.Generic;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.CodeContracts;
using Basic.Device.CameraService;
using Basic.Drawing;
using Basic.HTTP;
using Basic.LogWriter;
using TypeConverter = Gardalor.Basic.TypeConverter;

namespace MideDor
{
  public abstract class MjpegSubStreamBase : SubStreamBase
  {
    protected Double frameWidth;
    protected Double frameHeight;

    protected MotionFrameBuilder frameAssembler;

    public MjpegSubStreamBase(ConnectionParameters conParams,
      SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override Boolean Initialize()
    {
      frameAssembler = new MotionFrameBuilder(OnMotionRegions,
        OnMotionStopped, frameWidth, frameHeight);
      return base.Initialize();
    }

    /// <summary>
    /// Loops until the parser yields null or an empty array, then throws a SubStreamException,
    /// which ends reading.
    /// </summary>
    protected override void ReadStream()
    {
      MjpegParser parser = new MjpegParser(ResponseStream);
      while (true)
      {
        Byte[] frame = parser.ReadFrame();
        if (frame == null || frame.Length == 0)
        {
          throw new SubStreamException("Vivotek_Mjpeg_SubStream. Парсер возвратил пустой массив.");
        }
        ProcessFrame(frame);
      }
    }

    private void ProcessFrame(Byte[] frame)
    {
      if (frame == null || frame.Length == 0)
      {
        return;
      }
      Int32 tagIndex = ByteSearch.IndexOf(frame, JpegAppSegment.ApplicationTagBytes,
        0, frame.Length);
      if (tagIndex != -1)
      {
        // The two bytes after the two-byte tag are the big-endian segment length, which counts
        // itself but not the tag, so 2 is added: bytes 0x01 0x2C give 300 + 2 = 302.
        Int32 length = ((((65280 & ((Int32) frame[tagIndex + 2]) << 8)) | (255 & ((Int32) frame[tagIndex + 3]))) + 2);
        HandleAppSegment(new JpegAppSegment(frame, tagIndex, length));
      }
      PublishJpeg(frame);
    }

    private void HandleAppSegment(JpegAppSegment segment)
    {
      if (conParams.IsCamMDEnabled)
      {
        ProcessMotionZones(segment.Extension.MotionInfo
          .Detection.Zones);
      }
    }

    private void PublishJpeg(Byte[] frame)
    {
      // 0xFF 0xD8 is the JPEG start-of-image marker. Other data is dropped here, after any motion
      // data has already been taken from it.
      if (frame[0] == 255 && frame[1] == 216)
      {
        RawMJPEGFrame rawFrame = new RawMJPEGFrame();
        AudioFrameSink.Prepare(rawFrame);
        rawFrame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(frame);
        OnFrameReceived(rawFrame);
      }
    }

    private void ProcessMotionZones(List<MotionZone> zones)
    {
      if (zones == null || zones.Count == 0)
      {
        return;
      }
      frameAssembler.AddZones(zones);
    }
  }
}
