/*
 * Handles the authenticated "sendsound" request. It checks that the user's group may transmit
 * sound and that the request parameters parse, then reads a client id. It then hands the raw
 * request body as PCM to that client's sound sender on the channel. One SoundSenderProvider is
 * shared by all instances; the first processor constructed creates it from the decoding service's
 * encoder factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestName = "sendsound", RequestProcessorType = typeof(SendSoundRequestProcessor), NeedAuth = true)]
class SendSoundRequestProcessor : ChannelRequestProcessorBase
{
    /// <summary>
    /// Shared by all requests; the lock in the constructor keeps concurrent constructors from
    /// creating two providers.
    /// </summary>
    static SoundSenderProvider _soundSenderProvider;
    static readonly object _soundSenderProviderLock = new object();

    public SendSoundRequestProcessor(RequestValidator requestValidator,
        IAuthorizator authorizator,
        FrameDecodingService frameDecodingService)
        : base(requestValidator, authorizator)
    {
        lock (_soundSenderProviderLock)
            if (_soundSenderProvider == null)
                _soundSenderProvider = new SoundSenderProvider(frameDecodingService.CreateSoundEncoderFabric());
    }

    protected override void OnInitialize()
    {
    }

    public override void ProcessRequest()
    {
        if (!CheckRights())
            return;

        Guid clientId = GetGuidParameter("clientid");
        // GetGuidParameter has already written the error message, so the request simply ends.
        if (clientId == Guid.Empty)
            return;

        var cs = _soundSenderProvider.GetClientSoundSender(clientId, SecChannel);

        byte[] buf;
        // The whole body is buffered in memory before sending; an empty body yields an empty
        // array.
        using (var ms = new MemoryStream())
        {
            Request.InputStream.CopyTo(ms);
            buf = ms.ToArray();
        }

        cs.SendPcm(buf);
    }

    bool CheckRights()
    {
        // Rights are checked before parameters are parsed; a refusal writes a plain-text message
        // and ends processing.
        if ( CurrentUser.Group.CanTransmitSound == false)
        {
            WriteResponse("No rights to transmit sound");
            return false;
        }

        return ParseRequestParameters();
    }

    Guid GetGuidParameter(string name)
    {
        var value = String.Empty;
        if (Parameters.ContainsKey(name))
            value = Parameters[name];

        Guid id;

        // A missing key and an empty value get the same "not defined" message. An all-zero GUID is
        // rejected as incorrect, which lets Guid.Empty serve as the failure result.
        if (String.IsNullOrEmpty(value))
        {
            var message = String.Format("parameter {0} not defined", name);
            WriteResponse(message);
            return Guid.Empty;
        }
        if (!Guid.TryParse(value, out id)
            || id == Guid.Empty)
        {
            var message = String.Format("parameter {0} incorrect", name);
            WriteResponse(message);
            return Guid.Empty;
        }

        return id;
    }
}
