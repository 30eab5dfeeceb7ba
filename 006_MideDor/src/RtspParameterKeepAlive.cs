using System;
using System.Text;

using Gardalor;

class RtspParameterKeepAlive : RtspSessionBase
{
    private static readonly object _pairSessionParametersDictionaryLocker = new object();

    private static readonly System.Collections.Generic.Dictionary<string, byte[]> _pairSessionParametersDictionary = new System.Collections.Generic.Dictionary<string, byte[]>();

    private static readonly Byte[] _catalogCommandTemplate = { 0x55, 0x4d, 0x53, 0x43, 0x3c, 0x00, 0x00, 0x00, 0x10, 0x02, 0x16, 0x00, 0x24, 0x64, 0x24, 0x4e, 0x94, 0x6c, 0x95, 0x95, 0xee, 0x67, 0x99, 0xa8, 0xaa, 0xbe, 0x5e, 0x48, 0x02, 0x98, 0x4e, 0xe1, 0x1f, 0xf0, 0xe7, 0xee, 0x56, 0xa8, 0x99, 0x9b, 0x8f, 0x6f, 0x48, 0x02, 0x98, 0x4e, 0xe1, 0x1f, 0xf0, 0xe7, 0xee, 0x67, 0x99, 0xa8, 0xaa, 0xbe, 0x5e, 0x48, 0x02, 0x94 };

    private static readonly Byte[] _qualityTestCommandTemplate = { 0x55, 0x4d, 0x53, 0x43, 0x14, 0x00, 0x00, 0x00, 0x16, 0x02, 0x16, 0x00, 0x5c, 0x03, 0x26, 0x4e, 0xe1, 0x1f, 0xf0, 0xe7 };

    private static readonly Byte[] _undefinedCommand1Template = { 0x55, 0x4d, 0x53, 0x43, 0x14, 0x00, 0x00, 0x00, 0x31, 0x02, 0x16, 0x00, 0x5c, 0x03, 0x26, 0x4e, 0xe0, 0x1f, 0xf0, 0xe7 };

    private static readonly Byte[] _undefinedCommand2Template = { 0x55, 0x4d, 0x53, 0x43, 0x14, 0x00, 0x00, 0x00, 0x16, 0x02, 0x16, 0x00, 0x5c, 0x03, 0x26, 0x4e, 0xe0, 0x1f, 0xf0, 0xe7 };

    private static readonly Byte[] _undefinedCommand3Template = { 0x55, 0x4d, 0x53, 0x43, 0x14, 0x00, 0x00, 0x00, 0x41, 0x02, 0x16, 0x00, 0x5c, 0x03, 0x26, 0x4e, 0xe0, 0x1f, 0xf0, 0xe7 };

    private static readonly Byte[] _sessionKeyBeginning = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    private readonly IBytesMemoryManager _memoryManager;
    private readonly string pairSessionParametersKey;

    public RtspParameterKeepAlive(RtspSessionOwner connParams, ITcpClientFactory clientFactory, IBytesMemoryManager memoryManager)
        : base(connParams, clientFactory)
    {
        this._memoryManager = memoryManager;
        this.pairSessionParametersKey = PlayerRegistry.GetLogin() + ":" + PlayerRegistry.GetPassword() + "@" + string.Format("{0}:{1}", PlayerRegistry.GetHost(), PlayerRegistry.GetPort());
    }

    protected override bool RunKeepAliveStep()
    {
        if (!this.SendCatalogRequest())
        {
            return false;
        }

        if (!base.RunKeepAliveStep())
        {
            return false;
        }

        return this.SendUndefinedCommands();
    }

    private static bool TrySend(System.IO.Stream stream, IReferencedBytes data)
    {
        try
        {
            if (stream == null || data.Length == 0)
            {
                return false;
            }

            stream.Write(data.Buffer, data.Offset, data.Length);
            return true;
        }
        catch (Exception exc)
        {
            Logger.WriteError(exc, "Error sending data to the RTSP protocol");
            return false;
        }
    }

    private bool SendCatalogRequest()
    {
        using (var catalogRequestData = this.ComposeData(_catalogCommandTemplate, initializeSessionKey: true))
        {
            return this.SendAndValidateResponse(catalogRequestData);
        }
    }

    private bool SendUndefinedCommands()
    {
        using (var qualityTestCommandData = this.ComposeData(_qualityTestCommandTemplate))
        {
            using (var undefinedCommand1Data = this.ComposeData(_undefinedCommand1Template))
            {
                using (var undefinedCommand3Data = this.ComposeData(_undefinedCommand3Template))
                {
                    var combinedLength = qualityTestCommandData.Length + undefinedCommand1Data.Length + undefinedCommand3Data.Length;

                    using (var combinedData = this._memoryManager.CreateReferencedBytes(combinedLength))
                    {
                        Buffer.BlockCopy(qualityTestCommandData.Buffer, qualityTestCommandData.Offset, combinedData.Buffer, combinedData.Offset, qualityTestCommandData.Length);
                        var position = combinedData.Offset + qualityTestCommandData.Length;
                        Buffer.BlockCopy(undefinedCommand1Data.Buffer, undefinedCommand1Data.Offset, combinedData.Buffer, position, undefinedCommand1Data.Length);
                        position += undefinedCommand1Data.Length;
                        Buffer.BlockCopy(undefinedCommand3Data.Buffer, undefinedCommand3Data.Offset, combinedData.Buffer, position, undefinedCommand3Data.Length);

                        if (!this.SendAndValidateResponse(combinedData))
                        {
                            return false;
                        }
                    }
                }
            }
        }

        using (var undefinedCommand2Data = this.ComposeData(_undefinedCommand2Template))
        {
            return this.SendAndValidateResponse(undefinedCommand2Data);
        }
    }

    private IReferencedBytes ComposeData(byte[] commandTemplate, bool initializeSessionKey = false)
    {
        var headerString = string.Format("GET_PARAMETER rtsp://{0}:{1}{2} RTSP/1.0\r\n", this.host, this.controlPort, this.requestPath)
            + string.Format("CSeq: {0}\r\n", RtspRequest.SequenceNumber++)
            + "Content-Type: text/parameters\r\nSession: " + RtspRequest.SessionId + ";timeout=60\r\n"
            + string.Format("Content-Length: {0}\r\n\r\n", commandTemplate.Length);
        var headerBytes = Encoding.UTF8.GetBytes(headerString);
        var bytes = this._memoryManager.CreateReferencedBytes(headerBytes.Length + commandTemplate.Length);

        Buffer.BlockCopy(headerBytes, 0, bytes.Buffer, bytes.Offset, headerBytes.Length);
        Buffer.BlockCopy(commandTemplate, 0, bytes.Buffer, bytes.Offset + headerBytes.Length, commandTemplate.Length);
        
        this.FillSessionKey(bytes, headerBytes.Length, initializeSessionKey);

        return bytes;
    }

    private void FillSessionKey(IReferencedBytes bytes, int headerBytesLength, bool initializeSessionKey)
    {
        var sessionKeyBytes = this.GetSessionKeyBytes();
        var sessionBytesOffset = bytes.Offset + headerBytesLength + 12;
        var sessionBytesCount = initializeSessionKey ? sessionKeyBytes.Length : 4;

        Buffer.BlockCopy(sessionKeyBytes, 0, bytes.Buffer, sessionBytesOffset, sessionBytesCount);
    }

    private byte[] GetSessionKeyBytes()
    {
        byte[] sessionKeyBytes;

        lock (_pairSessionParametersDictionaryLocker)
        {
            if (_pairSessionParametersDictionary.ContainsKey(this.pairSessionParametersKey))
            {
                sessionKeyBytes = _pairSessionParametersDictionary[this.pairSessionParametersKey];
            }
            else
            {
                int cpSession;
                var sessionResult = int.TryParse(RtspRequest.SessionId, out cpSession);
                var sessionValue = sessionResult ? cpSession : DefaultValues.NextRandom();
                sessionKeyBytes = this.EncryptSessionKey(sessionValue);

                _pairSessionParametersDictionary.Add(this.pairSessionParametersKey, sessionKeyBytes);
            }
        }

        return sessionKeyBytes;
    }

    private byte[] EncryptSessionKey(int sessionValue)
    {
        var sessionBytes = new byte[44];

        using (var sessionValueData = IByteReader.GetInstance().GetReferencedBytes(sessionValue, this._memoryManager))
        {
            using (var loginData = RtspStringBytes.GetReferencedBytes(Encoding.UTF8, PlayerRegistry.GetLogin(), this._memoryManager))
            {
                using (var passwordData = RtspStringBytes.GetReferencedBytes(Encoding.UTF8, PlayerRegistry.GetPassword(), this._memoryManager))
                {
                    Buffer.BlockCopy(sessionValueData.Buffer, sessionValueData.Offset, sessionBytes, 0, sessionValueData.Length);
                    Buffer.BlockCopy(loginData.Buffer, loginData.Offset, sessionBytes, sessionValueData.Length, loginData.Length);
                    Buffer.BlockCopy(passwordData.Buffer, passwordData.Offset, sessionBytes, 24, passwordData.Length);
                }
            }
        }

        for (var i = 0; i < sessionBytes.Length; i++)
        {
            var history = i % _sessionKeyBeginning.Length;
            sessionBytes[i] = (byte)(sessionBytes[i] ^ _sessionKeyBeginning[history]);
        }

        return sessionBytes;
    }

    private bool SendAndValidateResponse(IReferencedBytes bytes)
    {
        string responseString;
        var success = this.TrySendAndGetResponse(bytes, out responseString);

        if (!success)
        {
            return false;
        }

        Logger.WriteInformation("Accepted the answer to the request." + Environment.NewLine + "Answer: " + responseString);

        var responseResult = base.ValidateResponseContent(responseString);

        return responseResult;
    }

    private bool TrySendAndGetResponse(IReferencedBytes bytes, out string responseString)
    {
        responseString = string.Empty;

        try
        {
            var sendResult = TrySend(RtspSocket.GetStream(), bytes);

            if (!sendResult)
            {
                Logger.WriteInformation("Failure when sending a GET_PARAMETER message to the RTSP protocol.");
                return false;
            }

            responseString = RtspProtocol.ReceiveCommand(RtspSocket.GetStream(), this.responseBytes, this.postBuff, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.SetParameter, false);

            if (string.IsNullOrEmpty(responseString))
            {
                Logger.WriteInformation("Failure when sending a GET_PARAMETER message to the RTSP protocol.");
                return false;
            }
        }
        catch (Exception exc)
        {
            Logger.WriteError(exc, "Error with network interaction with the registrar for the RTSP protocol.");
            return false;
        }

        return true;
    }
}
