/*
 * Two RTSP session variants are built on RtspUdpSessionBase, and each installs its own parser
 * object as State and copies constructor arguments onto it. Each response handler first runs the
 * base parse and then has State parse the same text, so both must succeed. ReceiveMedia reads
 * State.SecondaryStreamType to build one StreamSettings per track, pushes codec config to the
 * settings callback and starts RTP receivers on VideoClient and AudioClient. It then blocks until
 * every started receiver ends. The variants differ only in the parser type and in how config bytes
 * are sent on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

public class RtspTcpStream : RtspUdpSessionBase
{
  public RtspTcpStream(
  string strIP,
  string strProtocolde,
  NetworkStreamType TransmiteType,
  string RTSPUrl,
  int Buffer,
  string TransportString,
  bool bEncrypted,
  bool GetLagForReceive,
  bool EncodeVideoOnly) :
  base(strIP, strProtocolde, TransmiteType, RTSPUrl, Buffer, TransportString, bEncrypted, EncodeVideoOnly)
  {
    // This replaces State after the base constructor has run. ReceiveMedia casts State back to
    // RtspTrackParser2, so a State of any other type would make those casts yield null.
    State = new RtspTrackParser2();

    State.Manufacturer = strIP;
    State.FirmwareVersion = strProtocolde;
    State.UseRtcp = GetLagForReceive;
    // TransmiteType is stored as PrimaryStreamType, but ReceiveMedia branches on
    // SecondaryStreamType, which no code here sets.
    State.PrimaryStreamType = TransmiteType;
  }



  /// <summary>
  /// If the base parse fails, it returns false at once and State never sees the response. Otherwise
  /// State.CheckCredentials decides the result. The two SETUP handlers below follow the same
  /// pattern with SendRequest and ReadResponse.
  /// </summary>
  protected override bool ParseDescribeResponse(string strName)
  {
    if (!base.ParseDescribeResponse(strName))
    {
      return false;
    }
    if (State.CheckCredentials(strName, false))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  protected override bool ParseSetupVideoResponse(string strName)
  {
    if (!base.ParseSetupVideoResponse(strName))
    {
      return false;
    }
    if (State.SendRequest(strName, false))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  protected override bool ParseSetupAudioResponse(string strName)
  {
    if (!base.ParseSetupAudioResponse(strName))
    {
      return false;
    }
    if (State.ReadResponse(strName, false))
    {
      return true;

    }
    return false;

  }

  /// <summary>
  /// The list order is what the start-up code below indexes on. For VideoAndAudio, video is at
  /// index 0 and audio at index 1. For a single track, that track is at index 0.
  /// </summary>
  public override void ReceiveMedia(Action<byte[], bool> ReceiveDateForPrimSettings, Action<byte[], bool> ReceiveDateForApplicationAudio, Action<byte[], bool> ReceiveDateForApplicationVideo, Action<byte[]> ReceiveDatagram, CancellationToken cancellationToken)
  {
    List<StreamSettings> ListPakets = new List<StreamSettings>();
    if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || State.SecondaryStreamType == NetworkStreamType.VideoOnly)
    {
      // Video payloads are delivered to ReceiveDateForPrimSettings, the same callback that gets
      // the config buffers just below.
      StreamSettings PaketForVideo = new StreamSettings(0, 1
        , State.VideoPayloadType, null, false,
         ReceiveDateForPrimSettings,
         ReceiveDatagram);

      ListPakets.Add(PaketForVideo);
      // Both config buffers go to the settings handler before any receiver starts, so codec setup
      // arrives ahead of the first media packet. Despite its name, AudioConfigBytes holds the video's
      // PPS, which follows the SPS.
      ReceiveDateForPrimSettings((State as RtspTrackParser2).VideoConfigBytes, true);
      ReceiveDateForPrimSettings((State as RtspTrackParser2).AudioConfigBytes, true);
    }
    if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || State.SecondaryStreamType == NetworkStreamType.AudioOnly)
    {
      StreamSettings PaketForAudio = new StreamSettings(0, 1
          , State.AudioPayloadType, null, false,
          ReceiveDateForApplicationAudio,
         ReceiveDatagram);
      ListPakets.Add(PaketForAudio);

    }
    // An empty list means SecondaryStreamType is none of the three handled values, and that ends
    // in the exception.
    if (ListPakets.Count > 0)
    {
      if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio)
      {
        VideoReceiver = Command_VideoTransmite(ListPakets[0]);
        AudioReceiver = Command_AudioTransmite(ListPakets[1]);
        // Wait(-1) waits without a timeout, first for video and then for audio. ReceiveMedia
        // returns only after both receivers have stopped.
        VideoReceiver.Wait(-1);
        AudioReceiver.Wait(-1);
      }
      else if (State.SecondaryStreamType == NetworkStreamType.VideoOnly)
      {
        VideoReceiver = Command_VideoTransmite(ListPakets[0]);
        VideoReceiver.Wait(-1);
      }
      else if (State.SecondaryStreamType == NetworkStreamType.AudioOnly)
      {
        AudioReceiver = Command_AudioTransmite(ListPakets[0]);
        AudioReceiver.Wait(-1);
      }


    }
    else
    {
      throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
  }
  /// <summary>
  /// The receive timeout of 15000 ms is set before Connect, so each blocking read on the socket
  /// gives up after 15 seconds. The second Connect argument is State.GopLength, used as it stands.
  /// </summary>
  private ThreadHelper Command_AudioTransmite(object obj)
  {
    StreamSettings obj_p = (StreamSettings)obj;
    AudioClient.Client.ReceiveTimeout = 15000;
    AudioClient.Connect(Host, State.GopLength);
    RtpReceiver rtpClient = new RtpReceiver(AudioClient, obj_p);
    return rtpClient.StartReceiving();
  }
  private ThreadHelper Command_VideoTransmite(object obj)
  {
    StreamSettings obj_p = (StreamSettings)obj;
    VideoClient.Client.ReceiveTimeout = 15000;
    // Video connects with State.FrameWidth as the second argument, unlike audio's GopLength.
    VideoClient.Connect(Host, State.FrameWidth);
    RtpReceiver rtpClient = new RtpReceiver(VideoClient, obj_p);
    return rtpClient.StartReceiving();
  }
}


public class RtspUdpStream2 : RtspUdpSessionBase
{

  public RtspUdpStream2(
  string strIP,
  string strProtocolde,
  NetworkStreamType TransmiteType,
  string RTSPPath,
  int Buffer,
  string TransportString,
  bool bEncrypted,
  bool GetLagForReceive,
  bool EncodeVideoOnly) :
 base(strIP, strProtocolde, TransmiteType, RTSPPath, Buffer, TransportString, bEncrypted, EncodeVideoOnly)
  {
    // SdpMediaParser is the type that ReceiveMedia later casts State to for ConfigData, so State
    // has to stay this type.
    State = new SdpMediaParser();

    State.Manufacturer = strIP;
    State.FirmwareVersion = strProtocolde;
    State.UseRtcp = GetLagForReceive;
    State.PrimaryStreamType = TransmiteType;
  }

  /// <summary>
  /// This follows the same short-circuit rule as the other variant: a base failure returns false
  /// without calling CheckCredentials.
  /// </summary>
  protected override bool ParseDescribeResponse(string strName)
  {
    if (!base.ParseDescribeResponse(strName))
    {
      return false;
    }
    if (State.CheckCredentials(strName, false))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  protected override bool ParseSetupVideoResponse(string strName)
  {
    if (!base.ParseSetupVideoResponse(strName))
    {
      return false;
    }
    if (State.SendRequest(strName, false))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  protected override bool ParseSetupAudioResponse(string strName)
  {
    if (!base.ParseSetupAudioResponse(strName))
    {
      return false;
    }
    if (State.ReadResponse(strName, false))
    {
      return true;

    }
    return false;

  }

  /// <summary>
  /// Track selection and receiver start-up match the other variant. Only the config delivery
  /// differs: one ConfigData buffer instead of two separate buffers.
  /// </summary>
  public override void ReceiveMedia(Action<byte[], bool> ReceiveDateForPrimSettings, Action<byte[], bool> ReceiveDateForApplicationAudio, Action<byte[], bool> ReceiveDateForApplicationVideo, Action<byte[]> ReceiveDatagram, CancellationToken cancellationToken)
  {
    List<StreamSettings> ListPakets = new List<StreamSettings>();
    if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || State.SecondaryStreamType == NetworkStreamType.VideoOnly)
    {
      StreamSettings PaketForVideo = new StreamSettings(0, 1
        , State.VideoPayloadType, null, false,
         ReceiveDateForPrimSettings,
         ReceiveDatagram);

      ListPakets.Add(PaketForVideo);
      // ConfigData is forwarded only when it is non-null and longer than 4 bytes. For example, a
      // 4-byte buffer is skipped and a 5-byte buffer is passed on with the flag true.
      if ((State as SdpMediaParser).ConfigData != null && (State as SdpMediaParser).ConfigData.Length > 4)
      {
        ReceiveDateForPrimSettings((State as SdpMediaParser).ConfigData, true);
      }
    }
    if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || State.SecondaryStreamType == NetworkStreamType.AudioOnly)
    {
      StreamSettings PaketForAudio = new StreamSettings(0, 1
          , State.AudioPayloadType, null, false,
          ReceiveDateForApplicationAudio,
         ReceiveDatagram);
      ListPakets.Add(PaketForAudio);

    }
    if (ListPakets.Count > 0)
    {
      if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio)
      {
        // VideoAndAudio relies on both tracks having been added, with video at 0 and audio at 1.
        // Each receiver is started before either one is waited on.
        VideoReceiver = Command_VideoTransmite(ListPakets[0]);
        AudioReceiver = Command_AudioTransmite(ListPakets[1]);
        VideoReceiver.Wait(-1);
        AudioReceiver.Wait(-1);
      }
      else if (State.SecondaryStreamType == NetworkStreamType.VideoOnly)
      {
        VideoReceiver = Command_VideoTransmite(ListPakets[0]);
        VideoReceiver.Wait(-1);
      }
      else if (State.SecondaryStreamType == NetworkStreamType.AudioOnly)
      {
        AudioReceiver = Command_AudioTransmite(ListPakets[0]);
        AudioReceiver.Wait(-1);
      }


    }
    else
    {
      throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
  }
  /// <summary>
  /// This sets the same 15-second receive timeout as the first variant before connecting
  /// AudioClient and starting the receiver.
  /// </summary>
  private ThreadHelper Command_AudioTransmite(object obj)
  {
    StreamSettings obj_p = (StreamSettings)obj;
    AudioClient.Client.ReceiveTimeout = 15000;
    AudioClient.Connect(Host, State.GopLength);
    RtpReceiver rtpClient = new RtpReceiver(AudioClient, obj_p);
    return rtpClient.StartReceiving();
  }
  /// <summary>
  /// VideoClient connects to Host with State.FrameWidth, and the returned ThreadHelper is what
  /// ReceiveMedia waits on.
  /// </summary>
  private ThreadHelper Command_VideoTransmite(object obj)
  {
    StreamSettings obj_p = (StreamSettings)obj;
    VideoClient.Client.ReceiveTimeout = 15000;
    VideoClient.Connect(Host, State.FrameWidth);
    RtpReceiver rtpClient = new RtpReceiver(VideoClient, obj_p);
    return rtpClient.StartReceiving();
  }
}
