/*
 * Handles authorized sendsound requests by streaming the raw request body to a per-client sound
 * sender. Process stops at the first failing check: the user's group lacks CanTransmitSound,
 * ResolveChannel returns false, or clientid is missing or invalid. Otherwise it buffers the whole
 * body and passes it to SendPcm on the sender that the shared pool returns for the client id and
 * SecChannel.
 */
using System;
using System.IO;

using Gardalor.Config;
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(RequestName = "sendsound", RequestProcessorType = typeof(SendSoundProcessor), NeedAuth = true)]
class SendSoundProcessor : AuthorizedRequestProcessor
{
    /// <summary>
    /// Shared by all instances and created by the first constructed processor; the null check is
    /// made under a lock.
    /// </summary>
    private static SoundSenderPool _soundSenderManager;

    /// <summary>
    /// Serializes the first-use creation of the shared pool across concurrently constructed
    /// processors.
    /// </summary>
    private static readonly object _soundSenderManagerLock = new object();

    /// <summary>
    /// Only the frameDecodingService of the first constructed processor supplies the encoder
    /// factory; later instances reuse the existing pool.
    /// </summary>
    public SendSoundProcessor(RequestValidator requestValidator, IAuthorizator authorizator, FrameDecodingService frameDecodingService, IChannelsConfigReader channelsConfigReader)
        : base(requestValidator, authorizator, channelsConfigReader)
    {
        lock (_soundSenderManagerLock)
        {
            if (_soundSenderManager == null)
            {
                _soundSenderManager = new SoundSenderPool(frameDecodingService.CreateSoundEncoderFabric());
            }
        }
    }

    protected override void InitializeRequest()
    {
        // В данном модуле не используется.
    }

    public override void Process()
    {
        if (!HasTransmitSoundRight())
        {
            return;
        }

        var id = GetGuidConfigParameter("clientid");

        if (id == Guid.Empty)
        {
            return;
        }

        // Each check above has already returned when it fails, so id is a valid non-empty GUID
        // here.
        var soundSender = _soundSenderManager.GetClientSoundSender(id, SecChannel);

        byte[] buffer;

        // The whole body is read before sending, so SendPcm receives it in a single call.
        using (var mem = new MemoryStream())
        {
            HttpRequestContext.InputStream.CopyTo(mem);
            buffer = mem.ToArray();
        }

        soundSender.SendPcm(buffer);
    }

    /// <summary>
    /// Проверяет, есть ли права у пользователя на проигрывание оповещения.
    /// </summary>
    private bool HasTransmitSoundRight()
    {
        // rightOn is true when the group lacks the right, which ends the check with an error.
        var rightOn = CurrentUser.Group.CanTransmitSound == false;

        if (rightOn)
        {
            // Продолжать проверки не имеет смысла.
            SendError("No rights to transmit sound");
            return false;
        }

        return  ResolveChannel();
    }

    /// <summary>
    /// Sends an error and returns Guid.Empty when the parameter is missing, empty, unparseable or
    /// parses to Guid.Empty, so the caller tests for Guid.Empty only.
    /// </summary>
    private Guid GetGuidConfigParameter(string parameterName)
    {
        var strGuid = string.Empty;

        if (QueryParameters.ContainsKey(parameterName))
        {
            strGuid = QueryParameters[parameterName];
        }

        if (string.IsNullOrEmpty(strGuid))
        {
            var errMessage = $"parameter {parameterName} not defined";
            SendError(errMessage);
            return Guid.Empty;
        }

        Guid guid;
        if (!Guid.TryParse(strGuid, out guid) || guid == Guid.Empty)
        {
            var errMessage = $"parameter {parameterName} incorrect";
            SendError(errMessage);
            return Guid.Empty;
        }

        return guid;
    }
}
