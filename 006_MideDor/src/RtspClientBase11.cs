/*
 * Opens an RTP-over-TCP video stream with one HTTP GET request and then reads interleaved packets
 * from the same socket. A derived class must set ContentBase, host and port before OpenStream
 * runs. OpenStream sends the request, checks that the status is "200", and fills session with
 * payload types and channel numbers parsed from the reply. PlaybackLoop then builds one read
 * request per enabled media kind and hands the stream to an InterleavedReader. Only video packets
 * go on, to Dispatcher. ClearSources closes the socket.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using System.IO;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Collections.Generic;
using Basic.Utils.Network;

public abstract class RtspClientBase11 : MjpegStreamProvider9
{
   protected TcpClient tcpClient;
   protected NetworkStream DataStream;
   protected RtspClientBase6 session;
   protected ByteChunkBuffer2 statistics = new ByteChunkBuffer2();
   /// <summary>
   /// The request line appends "1" to this text. The same text is also the key used to find the
   /// status in the reply.
   /// </summary>
   protected String ProtocolVersion = "HTTP/1.";

   public RtspClientBase11( ConnectionParameters conParams, SubStreamParameters subParams )
      : base( conParams, subParams )
   {
   }

   #region Реализация virtual абстрактных методов
   protected override bool OpenStream( CancellationToken token )
   {
      // Base setup runs before the socket is created.
      base.OpenStream( token );
      // Формируем строку запроса для инициации соединения на RTSP-сервере
      string strPostHandle = string.Format(
         "GET {0} {1}1\r\nUser-Agent: {2}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" +
         (string.IsNullOrEmpty( conParams.Login ) && string.IsNullOrEmpty( conParams.Password ) ?
         "" : "Authorization: {3} {4}\r\n") + "Content-Length: 57\r\n\r\nCseq: 1\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n",
         ContentBase, ProtocolVersion, ClientInfo.UserAgent, conParams.Login, conParams.Password );
      // Инициализируем соединение с камерой
      tcpClient = SocketFactory.CreateClient( base.IsNarrow, conParams.IsIpv6Enabled );
      // host and port come from the derived class's OpenStream, which sets them before calling
      // this method.
      tcpClient.Connect( host, port );
      DataStream = tcpClient.GetStream();
      string strReceive = string.Empty;
      // Each failure path logs the problem and returns false, leaving tcpClient open until
      // ClearSources runs.
      if (RtspStreamBase3.SendRequest( DataStream, strPostHandle ))
      {
         // The reply is read up to the blank line, CR LF CR LF, that ends the HTTP headers.
         if ((strReceive =
            RtspStreamBase3.ReadResponse( DataStream, new byte[] { 0x0D, 0x0A, 0x0D, 0x0A }, 200, 1 ) ) != null)
         {
            string status = TextParser.GetFieldValue(
               strReceive, ProtocolVersion, new char[] { ' ' }, new char[] { ' ' } );
            // Any value other than "200", including a missing status, counts as failure.
            if (status != "200")
            {
               Logger.Log(
                  "При попытке установить соединение пришёл ответ с кодом: " + status );
               return false;
            }
         }
         else
         {
            Logger.Log(
               "Неудача при приеме ответа с камеры." );
            return false;
         }
      }
      else
      {
         Logger.Log(
            "Неудача при посылке сообщения камере по протоколу." );
         return false;
      }

      // The field is declared as RtspClientBase6 but holds an SdpTrackParser3.
      session = new SdpTrackParser3();
      // int.Parse throws if the reply has no "m=video" field, so a camera that omits it fails here
      // rather than returning false. Audio is not received, so a missing "m=audio" is accepted.
      session.DefaultPayloadType = int.Parse(
         TextParser.GetFieldValue( strReceive, "m=video",
            new char[] { ' ' }, new char[] { ' ' } ) );
      int audioPayloadType;
      if (int.TryParse(
         TextParser.GetFieldValue( strReceive, "m=audio",
            new char[] { ' ' }, new char[] { ' ' } ), out audioPayloadType ))
         session.AlternatePayloadType = audioPayloadType;
      // Url takes the text between '=' and '-' after "hisiinterleaved", and Path the text between
      // '-' and ';'. For example, "hisiinterleaved=0-1;" gives Url "0" and Path "1", which
      // PlaybackLoop uses as the video channel bytes.
      session.Url =
         TextParser.GetFieldValue( strReceive, "hisiinterleaved", new char[] { '=' }, new char[] { '-' } );
      session.Path =
         TextParser.GetFieldValue( strReceive, "hisiinterleaved", new char[] { '-' }, new char[] { ';' } );
      // With both types set to VideoOnly, PlaybackLoop registers only the video request.
      session.PrimaryStreamType = RtspStreamType.VideoOnly;
      session.SecondaryStreamType = RtspStreamType.VideoOnly; // Аудио не поддерживаем

      // Statistics start from zero for each new connection.
      statistics.Reset();
      return true;
   }

   protected override void ClearSources()
   {
      if (tcpClient != null)
      {
         // The 1 ms timeouts are set just before Close; the field is cleared so a second call does
         // nothing.
         tcpClient.SendTimeout = 1;
         tcpClient.ReceiveTimeout = 1;
         tcpClient.Close();
         tcpClient = null;
      }
   }

   /// <summary>
   /// The choice depends only on SecondaryStreamType. Convert.ToByte throws if a channel string is
   /// not a number from 0 to 255.
   /// </summary>
   protected override void PlaybackLoop( CancellationToken token )
   {
      List<SendRequest> streams = new List<SendRequest>();
      // Видео...
      if (session.SecondaryStreamType == RtspStreamType.VideoAndAudio || session.SecondaryStreamType == RtspStreamType.VideoOnly ||
         session.SecondaryStreamType == RtspStreamType.VideoaAndAudioAndMetadata || session.SecondaryStreamType == RtspStreamType.VideoAndMetadata)
      {
         // The video channel bytes come from Url and Path, parsed from the reply in OpenStream.
         SendRequest video = new SendRequest(
            Convert.ToByte( session.Url ), Convert.ToByte( session.Path ),
            session.DefaultPayloadType, null, false, OnVideoPacket );
         streams.Add( video );
      }
      // Аудио...
      if (session.SecondaryStreamType == RtspStreamType.VideoAndAudio || session.SecondaryStreamType == RtspStreamType.AudioOnly ||
         session.SecondaryStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
      {
         SendRequest audio = new SendRequest(
            Convert.ToByte( session.Transport ), Convert.ToByte( session.ContentBase ),
            session.AlternatePayloadType, null, false, OnAudioPacket );
         streams.Add( audio );
      }
      // Метаданные...
      if (session.SecondaryStreamType == RtspStreamType.VideoAndMetadata || session.SecondaryStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
      {
         SendRequest metadata = new SendRequest(
            Convert.ToByte( session.Codec ), Convert.ToByte( session.Sdp ),
            session.MetadataPayloadType, null, false, OnMetadataPacket );
         streams.Add( metadata );
      }
      // If no media kind is enabled, the loop throws instead of returning quietly.
      if (streams.Count > 0)
      {
         InterleavedReader rtspClient = new InterleavedReader( DataStream, streams, session );
         rtspClient.ReadTimer( token );
      }
      else
         throw new ApplicationException( "Не удалось запустить прием данных по RTSP" );
   }

   /// <summary>
   /// Null or empty packets are dropped; every other packet is passed whole to Dispatcher.
   /// </summary>
   private void OnVideoPacket( byte[] rtpPacket, bool format )
   {
      if (rtpPacket == null || rtpPacket.Length == 0)
         return;

      Dispatcher.ProcessData( rtpPacket, 0, rtpPacket.Length );
   }

   /// <summary>
   /// Audio packets are received but discarded.
   /// </summary>
   private void OnAudioPacket( byte[] rtpPacket, bool format )
   {

   }

   private void OnMetadataPacket( byte[] rtpPacket, bool format )
   {
   }
   #endregion
}
