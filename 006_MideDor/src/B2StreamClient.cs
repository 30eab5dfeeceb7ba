/*
 * Connects to a camera over TCP, sends a fixed 128-byte login block, and then hands the network
 * stream to a parser with one subscription per requested stream. The login counts as passed once a
 * reply of the same length comes back. OpenSession runs Connect and then Authenticate. It must
 * succeed before StartReceiving, which reads from Connection. Connection is the shared state:
 * Connect replaces it, and CloseConnection and failed connects close and clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net.Configuration;
using System.ServiceModel;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Audio;
using Gardalor;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;


public class B2StreamClient
{
    #region var
    protected string Host;
    protected int Port;
    protected System.Net.Sockets.TcpClient Connection;
    protected bool UseTls;
    /// <summary>
    /// Set from the constructor's priorityFlag and passed, together with UseTls, to
    /// SocketFactory.CreateClient.
    /// </summary>
    protected bool KeepAlive;
    protected System.Net.NetworkCredential Credentials;

    protected StreamOptions Options; // описание потока

    /// <summary>
    /// Rebuilt on every StartReceiving call with the video and/or audio subscriptions that are
    /// handed to the parser.
    /// </summary>
    protected List<StreamSubscription> Subscriptions; // потоки
    #endregion

    #region Конструктор и виртуальные методы
    /// <summary>
    /// Only stores settings and makes no connection. AudioPath is not taken from the arguments and
    /// keeps the default that StreamOptions assigns.
    /// </summary>
    public B2StreamClient(System.Net.NetworkCredential InputCredential, string Address, int Port, bool UseSSL, B2StreamType StreamType,
    string Url, bool priorityFlag)
    {
        Credentials = InputCredential;
        Host = Address;
        this.Port = Port;
        UseTls = UseSSL;

        Options = new StreamOptions();
        Options.StreamType = StreamType;
        Options.VideoPath = Url;

        KeepAlive = priorityFlag;
    }

    /// <summary>
    /// Установить соединение TCP сокетом и выполнить аутентификацию
    /// </summary>
    public virtual bool OpenSession()
    {
        // Устанавливаем соединение с хостом
        if (Connect() == false)
            return false;

        // Аутентификация
        if (Authenticate() == false)
            return false;

        return true;
    }

    /// <summary>
    /// Errors while closing are logged and swallowed, so this can be called on a client that is
    /// already closed or was never opened.
    /// </summary>
    public virtual void CloseConnection()
    {
        try
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, ex.Message);
        }
    }

    /// <summary>
    /// Включить получение данных по TCP
    /// </summary>
    /// <param name="videoHandler">Поток данных кадров, принятых видеопотоком TCP</param>
    /// <param name="audioHandler">Поток данных кадров, принятых аудиопотоком TCP</param>
    public virtual void StartReceiving(Action<Byte[]> videoHandler, Action<Byte[]> audioHandler, CancellationToken token)
    {
        // Each subscription's Slot is its packet's payload offset minus the 12-byte common header:
        // 44 - 12 = 32 for video and 28 - 12 = 16 for audio.
        Subscriptions = new List<StreamSubscription>();

        // Поток видео
        if (Options.StreamType == B2StreamType.VideoAndAudio ||
            Options.StreamType == B2StreamType.VideoOnly)
        {
            StreamSubscription _VideoStream = new StreamSubscription(videoHandler, Options.VideoPath, VideoPacket3.PayloadOffset - PacketHeader2.HeaderSize);
            Subscriptions.Add(_VideoStream);
        }

        // Поток аудио
        if (Options.StreamType == B2StreamType.VideoAndAudio ||
            Options.StreamType == B2StreamType.AudioOnly)
        {
            StreamSubscription _AudioStream = new StreamSubscription(audioHandler, Options.AudioPath, AudioPacket2.PayloadOffset - PacketHeader2.HeaderSize);
            Subscriptions.Add(_AudioStream);
        }

        // запуск всех потоков
        if (Subscriptions.Count > 0)
        {
            // Both subscriptions share one network stream and one parsing manager. Connection must
            // be open here, otherwise GetStream is called on null. A stream type matching neither
            // branch leaves the list empty and throws.
            MideDorRtspAuxParsingManager _Stream = new MideDorRtspAuxParsingManager(Connection.GetStream(), Subscriptions);
            _Stream.ReadFrames(token);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по B2");
    }
    #endregion

    #region private
    /// <summary>
    /// Установить соединение TCP сокетом 
    /// </summary>
    private bool Connect()
    {
        try
        {
            // A reconnect first closes the previous client, so only one socket is held at a time.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            Connection = SocketFactory.CreateClient(UseTls, KeepAlive);
            Connection.Connect(Host, Port);
            return true;
        }
        catch (Exception ex)
        {
            // On failure the half-created client is closed and cleared, so Connection ends up null
            // and false is returned instead of an exception.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Выполнить аутентификацию
    /// </summary>
    private bool Authenticate()
    {
        // Login and password each fill a fixed 64-byte field, zero-padded after the ASCII text.
        // Characters outside ASCII are encoded as '?'.
        Byte[] login = new byte[64];
        Byte[] pass = new byte[64];

        // The reply must be exactly as long as the request, 64 + 64 = 128 bytes, and pack is
        // reused as the receive buffer.
        int len = 128;
        System.Text.Encoding.ASCII.GetBytes(Credentials.UserName, 0, Credentials.UserName.Length, login, 0);
        System.Text.Encoding.ASCII.GetBytes(Credentials.Password, 0, Credentials.Password.Length, pass, 0);
        byte[] pack = System.Linq.Enumerable.ToArray(
            (IEnumerable<byte>)ByteArrayJoiner.Concat2(login, pass));


        try
        {
            if (Connection != null && Connection.Connected == true)
            {
                var stream = Connection.GetStream();
                stream.Write(pack, 0, pack.Length);
                int b = 0;
                int r;
                // Read may return fewer bytes than asked, so the loop runs until 128 bytes have
                // arrived or the peer closes the stream (Read returns 0).
                while (b < len && (r = stream.Read(pack, b, len - b)) > 0)
                    b += r;
                // Only the reply length decides success; the received bytes themselves are not
                // inspected.
                if (b == len)
                {
                    Logger.Log("Аутентификация пройдена.");
                    return true;
                }
                else
                {
                    Logger.Log("Было прочитанно " + b.ToString() + " байт вместо " + len + ". Аутентификация не пройдена.");
                    return false;
                }
            }
            else
            {
                Logger.Log("Подключение разорванно. Аутентификация не пройдена.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "* Ошибка Учетной записи с таким логином не существует, либо пароль неверный.");
            return false;
        }
    }
    #endregion
}
