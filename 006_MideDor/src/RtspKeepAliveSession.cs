using System;
using System.Collections.Generic;
using System.Text;

class RtspKeepAliveSession : RtspTcpSession
{ 
  private readonly Gardalor.IBytesMemoryManager _bytesMemoryManager; 
  
  private readonly string _connectionKey;
 
  private static readonly Dictionary<string, byte[]> PatternCache = new Dictionary<string, byte[]>();
 
  private static readonly object PatternCacheLock = new object();
  
  private static readonly byte[] CredentialMask = new byte[]
  {
    (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0,
    (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0,
    (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0
  };
  private static readonly byte[] AuthMessage = new byte[]
  {
    (byte) 85,  (byte) 77,  (byte) 83, (byte) 67, (byte) 60,  (byte) 0, (byte) 0,   (byte) 0,  (byte) 16,  (byte) 2,
    (byte) 22,  (byte) 0,   (byte) 36, (byte) 100,  (byte) 36,  (byte) 78, (byte) 148, (byte) 108, (byte) 149, (byte) 149,
    (byte) 238, (byte) 103, (byte) 153, (byte) 168, (byte) 170, (byte) 190, (byte) 94,  (byte) 72,  (byte) 2,   (byte) 152,
    (byte) 78,  (byte) 225, (byte) 31,  (byte) 240, (byte) 231, (byte) 238, (byte) 86,  (byte) 168, (byte) 153, (byte) 155,
    (byte) 143, (byte) 111, (byte) 72,  (byte) 2,   (byte) 152, (byte) 78,  (byte) 225, (byte) 31,  (byte) 240, (byte) 231,
    (byte) 238, (byte) 103, (byte) 153, (byte) 168, (byte) 170, (byte) 190, (byte) 94,  (byte) 72,  (byte) 2,   (byte) 148
  };
  private static readonly byte[] FirstCommandMessage = new byte[]
  {
    (byte) 85, (byte) 77, (byte) 83, (byte) 67, (byte) 20, (byte) 0, (byte) 0, (byte) 0, (byte) 22, (byte) 2, (byte) 22, (byte) 0, (byte) 92, (byte) 3, (byte) 38, (byte) 78, (byte) 225, (byte) 31, (byte) 240, (byte) 231
  };
  private static readonly byte[] SecondCommandMessage = new byte[]
  {
    (byte) 85, (byte) 77, (byte) 83, (byte) 67, (byte) 20, (byte) 0, (byte) 0, (byte) 0, (byte) 49, (byte) 2, (byte) 22, (byte) 0, (byte) 92, (byte) 3, (byte) 38, (byte) 78, (byte) 224, (byte) 31, (byte) 240, (byte) 231
  };
  private static readonly byte[] FinalCommandMessage = new byte[]
  {
    (byte) 85, (byte) 77, (byte) 83, (byte) 67, (byte) 20, (byte) 0, (byte) 0, (byte) 0, (byte) 22, (byte) 2, (byte) 22, (byte) 0, (byte) 92, (byte) 3, (byte) 38, (byte) 78, (byte) 224, (byte) 31, (byte) 240, (byte) 231
  };
  private static readonly byte[] ThirdCommandMessage = new byte[]
  {
    (byte) 85, (byte) 77, (byte) 83, (byte) 67, (byte) 20, (byte) 0, (byte) 0, (byte) 0, (byte) 65, (byte) 2, (byte) 22, (byte) 0, (byte) 92, (byte) 3, (byte) 38, (byte) 78, (byte) 224, (byte) 31, (byte) 240, (byte) 231
  };
  public RtspKeepAliveSession( RtspStreamSettings settings,
Gardalor.ITcpClientFactory tcpClientFactory,
Gardalor.IBytesMemoryManager bytesMemoryManager)
    : base(settings, tcpClientFactory)
  {
    _bytesMemoryManager = bytesMemoryManager;
    _connectionKey =
      string.Format("{0}:{1}@", (object) ConnectionParams.Login, (object) ConnectionParams.Password) + 
      string.Format("{0}:{1}", (object) ConnectionParams.Host, (object) ConnectionParams.Port);
  }

  protected override bool SendPlay()
  {
    if (!Authorize())
      return false;
    if (!base.SendPlay())
      return false;
    return SendCommands();
  }

  private static bool WriteToStream(System.IO.Stream stream,
Gardalor.IReferencedBytes data)
  {
    try
    {
      if (stream == null || data.Length == 0)
        return false;
      stream.Write(data.Buffer, data.Offset, data.Length);
      return true;
    }
    catch (Exception ex)
    {
      LogFacade.LogDebugException(ex, "Ошибка при посылке данных камере по протоколу RTSP");
      return false;
    }
  }

  private bool Authorize()
  {
    using (Gardalor.IReferencedBytes titleBytes = CreateRequest(
      AuthMessage
      , true
    ))
    {
      var success = SendRequest(titleBytes);
      return success;
    }
  }

  private bool SendCommands()
  {
    using (Gardalor.IReferencedBytes titleBytes1 = CreateRequest(
      FirstCommandMessage
      , false
    ))
    using (Gardalor.IReferencedBytes cacceptBytes2 = CreateRequest(
      SecondCommandMessage
      , false
    ))
    using (Gardalor.IReferencedBytes eacceptBytes3 = CreateRequest(
      ThirdCommandMessage
      , false
    ))
    {
      int length = titleBytes1.Length + cacceptBytes2.Length + eacceptBytes3.Length;
      using (Gardalor.IReferencedBytes mbytes4 = _bytesMemoryManager.CreateReferencedBytes(
        length
      ))
      {
      
        System.Buffer.BlockCopy(
          titleBytes1.Buffer, 
          titleBytes1.Offset, 
          mbytes4.Buffer, 
          mbytes4.Offset, 
          titleBytes1.Length
        );
        int destinationOffset = mbytes4.Offset + titleBytes1.Length;
        System.Buffer.BlockCopy(
          cacceptBytes2.Buffer, 
          cacceptBytes2.Offset, 
          mbytes4.Buffer, 
          destinationOffset, 
          cacceptBytes2.Length
        );
        destinationOffset += cacceptBytes2.Length;
        System.Buffer.BlockCopy(
          eacceptBytes3.Buffer, 
          eacceptBytes3.Offset, 
          mbytes4.Buffer, 
          destinationOffset, 
          eacceptBytes3.Length
        );
        var success = SendRequest(mbytes4);
        if (!success)
          return false;
      }
      
    }
    using (Gardalor.IReferencedBytes balanceBytes = 
      CreateRequest(
        FinalCommandMessage, 
        false
      ))
    {

      var success = SendRequest(balanceBytes);
      return success;
    }
  }

  private Gardalor.IReferencedBytes CreateRequest(
    byte[] body
  , bool fullPattern = false
  )
  {
    string header =
      string.Format(
        "GET_PARAMETER rtsp://{0}:{1}{2} RTSP/1.0\r\n"
      , (object) Host
      , (object) Port
      , (object) MediaPath
      )
      + 
      string.Format("CSeq: {0}\r\n"
      , (object) StreamInfo.ChannelCount++)
      + 
      "Content-Type: text/parameters\r\n"
      + 
      string.Format(
        "Session: {0};timeout=60\r\n"
      , (object) StreamInfo.SessionId)
      +
      string.Format(
        "Content-Length: {0}\r\n\r\n"
      , (object) body.Length);
    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(header);
    Gardalor.IReferencedBytes referencedBytes = _bytesMemoryManager.CreateReferencedBytes(bytes.Length + body.Length);
    System.Buffer.BlockCopy((Array) bytes, 0, (Array) referencedBytes.Buffer, referencedBytes.Offset, bytes.Length);
    System.Buffer.BlockCopy((Array) body, 0, (Array) referencedBytes.Buffer, referencedBytes.Offset + bytes.Length, body.Length);
    ApplyPattern(referencedBytes, bytes.Length, fullPattern);
    return referencedBytes;
  }

  private void ApplyPattern(
    Gardalor.IReferencedBytes request
  , int headerLength
  , bool fullPattern
  )
  {
    byte[] pattern = GetPattern();
    int destinationOffset = request.Offset + headerLength + 12;
    int length = fullPattern ? pattern.Length : 4;
    System.Buffer.BlockCopy((Array) pattern, 0, (Array) request.Buffer, destinationOffset, length);
  }

  private byte[] GetPattern()
  {
    lock ((object) PatternCacheLock)
    {
      byte[] pattern;
      if (PatternCache.ContainsKey(_connectionKey))
      {
        pattern = PatternCache[_connectionKey];
      }
      else
      {
        int length;
        if (!int.TryParse(StreamInfo.SessionId, out length))
        {
          length = RandomSource.NextRandom();
        }
        pattern = BuildPattern(length);
        PatternCache.Add(_connectionKey, pattern);
      }
      return pattern;
    }
  }

  private byte[] BuildPattern(int sessionNumber
  )
  {
    byte[] data = new byte[44];
    using (Gardalor.IReferencedBytes referencedBytes1 =
      ((BigEndianReader)BigEndianReader.Instance()).ToReferencedBytes(sessionNumber, _bytesMemoryManager))
    {
      using (Gardalor.IReferencedBytes referencedBytes2 =
        EncodingExtensions.EncodeToReferencedBytes(
          System.Text.Encoding.UTF8
        , ConnectionParams.Login
        , _bytesMemoryManager)
      )
      {
        using (Gardalor.IReferencedBytes referencedBytes3 =
          EncodingExtensions.EncodeToReferencedBytes(
            System.Text.Encoding.UTF8
          , ConnectionParams.Password
          , _bytesMemoryManager)
        )
        {
          System.Buffer.BlockCopy((Array) referencedBytes1.Buffer, referencedBytes1.Offset, (Array) data, 0, referencedBytes1.Length);
          System.Buffer.BlockCopy((Array) referencedBytes2.Buffer, referencedBytes2.Offset, (Array) data, referencedBytes1.Length, referencedBytes2.Length);
          System.Buffer.BlockCopy((Array) referencedBytes3.Buffer, referencedBytes3.Offset, (Array) data, 24, referencedBytes3.Length);
        }
      }
    }
    for (int index = 0; index < data.Length; ++index
    )
    {
      int patternIndex = index % CredentialMask.Length;
      data[index] ^= CredentialMask[patternIndex];
    }
    return data;
  }

  private bool SendRequest(
    Gardalor.IReferencedBytes request
  )
  {
    string response;
    bool successfully = TrySendAndReceive(request, out response);
    if (!successfully)
      return false;
    LogFacade.LogDebugMessage(
      "Принят ответ на запрос." + System.Environment.NewLine + "Ответ: " + response
    );
    bool res = IsStatusOk(response);
    return res;
  }

  private bool TrySendAndReceive(
    Gardalor.IReferencedBytes request
  , out string response
  )
  {
    response = string.Empty;
    try
    {
      if (!WriteToStream(VideoStream, request))
      {
        LogFacade.LogDebugMessage("Неудача при посылке сообщения GET_PARAMETER регистратору по протоколу RTSP.");
        return false;
      }
      response = ReadResponse(
        VideoStream, 
        HeaderTerminator, 
        ResponseTimeout, 
        Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.GetParameter, 
        false
      );
      if (string.IsNullOrEmpty(response))
      {
        LogFacade.LogDebugMessage("Неудача при посылке сообщения GET_PARAMETER регистратору по протоколу RTSP.");
        return false;
      }
    }
    catch (Exception ex)
    {
      LogFacade.LogDebugException(ex, "Ошибка при сетевом взаимодействии с регистратором по протоколу RTSP.");
      return false;
    }
    return true;
  }
}
