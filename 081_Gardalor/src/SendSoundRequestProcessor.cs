/*
 * Handles "sendsound" requests. After checking the user's sound and camera rights and a clientid
 * parameter, it reads the entire request body into memory and passes it as PCM to the per-client
 * sender for the requested channel. The encoder factory is static and shared by every instance.
 * The first constructed processor creates it under a lock, and the frameDecodingService given to
 * later constructors is not used for it.
 */
using System;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Common.Client;
using Gardalor.ClientServer.Common.ReceivingQueueClient;
using Gardalor.ClientServer.Frames;
using Gardalor.ClientServer.Requests;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using System.IO;
using Gardalor.Otds;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "sendsound",
  RequestProcessorType = typeof(SendSoundRequestProcessor))]
class SendSoundRequestProcessor : FramesSenderRequestProcessor
{
  static SoundEncoderFabric _clientSoundSenders;
  private static readonly object _clientSoundSendersLock = new object();

  public SendSoundRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator,
    FrameDecodingService frameDecodingService, IChannelsConfigReader channelsConfigReader)
    : base(requestValidator, authorizator, channelsConfigReader)
  {

    lock (_clientSoundSendersLock)
    {
      if (_clientSoundSenders == null)
        _clientSoundSenders = new SoundEncoderFabric(frameDecodingService.CreateSoundEncoderFabric());
    }
  }
  /// <summary>
  /// Empty override; the rights and parameter checks happen inside ProcessRequest.
  /// </summary>
  protected override void ValidateRequest()
  {
  }

  public override void ProcessRequest()
  {
    NLogPlatformServices.LogInfo("SendSound");

    if (!CheckAbilities()) return;

    // An empty Guid means ParseGuidParameter has already sent a bad-request reply, so processing
    // just stops.
    Guid clientId = ParseGuidParameter("clientid");
    if (clientId == Guid.Empty)
      return;
    var clientQSender = _clientSoundSenders.GetClientSoundSender(clientId, SecChannel);
    byte[] soundData;
    using (var ms = new MemoryStream())
    {
      GetRequestProcessingContext().GetInputStream().CopyTo(ms);
      soundData = ms.ToArray();
    }
    clientQSender.SendPcm(soundData);

  }


  /// <summary> проверка прав </summary>
  private bool CheckAbilities()
  {
    if (!CurrentUser.Group.CanTransmitSound)
    {
      HandleBadRequest("No rights to transmit sound");
      return false;
    }

    return CheckCamerasRights();
  }

  /// <summary>
  /// Reports a bad request and returns Guid.Empty when the parameter is absent, empty, not a GUID
  /// or the all-zero GUID, so callers need only test for Guid.Empty.
  /// </summary>
  private Guid ParseGuidParameter(string paraName)
  {
    string parameterValue = string.Empty;
    if (GetParameters().ContainsKey(paraName))
      parameterValue = GetParameters()[paraName];

    if (string.IsNullOrEmpty(parameterValue))
    {
      var str = string.Format("parameter {0} not defined", paraName);
      HandleBadRequest(str);
      return Guid.Empty;
    }

    Guid guid;
    if (!Guid.TryParse(parameterValue, out guid) || guid == Guid.Empty)
    {
      var str = string.Format("parameter {0} incorrect", paraName);
      HandleBadRequest(str);
      return Guid.Empty;
    }

    return guid;
  }
}
