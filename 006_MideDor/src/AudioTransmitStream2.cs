using System;
using System.Net;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

/// <summary>
/// Класс отвечает за работу со звуком для Beward_N13xxx.
/// </summary>
internal class AudioTransmitStream2 : CameraStreamBase
{
    #region Private fields

    /// <summary>
    /// Очередь звука, предназначенного к передаче на камеру.
    /// <remarks>Звуковые данные буферизуются для того, чтобы была возможность объединения
    /// звуковых данных в буфере камере - в противном случае буфер камеры может переполниться
    /// что приведет к прерыванию звукового потока.</remarks>
    /// </summary>
    private readonly OutputSoundQueue outputSoundQueue = new OutputSoundQueue(16);


    /// <summary>
    /// Повторное использование соединения - экономит время.
    /// </summary>
    private readonly CgiWebClient conn2Cam = new CgiWebClient(false);

    #endregion

    #region .ctor

    public AudioTransmitStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region Abstract members impls

    /// <summary>
    /// <see cref="FrameProviderBase7.StartStream"/>
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        this.SetServerAndPort(80);

        //Запросим включение микрофона
        const string reqOption = ("/cgi-bin/operator/param?action=update&microphone=on");
        RequestSettings request = new RequestSettings(this.ConParams, reqOption);

        WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
        // The microphone must be switched on before audio is sent. The result of this request does
        // not decide the return value.
        this.conn2Cam.DownloadString(webRequest, null, null, null);

        return true;
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.StopStream"/>
    /// </summary>
    protected override void ClearSources()
    {
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.ProcessFrames"/>
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (cancellationToken.IsCancellationRequested == false)
        {
            // The one-second timeout lets the loop notice cancellation even while no sound is
            // queued.
            RawG711UFrame outFrame = this.outputSoundQueue.Dequeue(1000) as RawG711UFrame;
            // Frames that are not RawG711UFrame come out as null from the cast and are dropped.
            if (outFrame != null)
            {
                //Сделано именно так потому что так в документации от производителя
                var beginPart = System.Text.Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: audio/wav\r\n");
                var endPart = System.Text.Encoding.ASCII.GetBytes("\r\n--myboundary\r\n");

                //Запакуем звуковые данные так как требуется по интерфейсу
                byte[] part = new byte[beginPart.Length + outFrame.UndecodedRefData.Length + endPart.Length];
                Buffer.BlockCopy(beginPart, 0, part, 0, beginPart.Length);
                // Only Length bytes are copied, starting at offset 0 of the frame's buffer.
                Buffer.BlockCopy(outFrame.UndecodedRefData.Buffer, 0, part, beginPart.Length, outFrame.UndecodedRefData.Length);
                Buffer.BlockCopy(endPart, 0, part, beginPart.Length + outFrame.UndecodedRefData.Length, endPart.Length);

                RequestSettings request = new RequestSettings(this.ConParams, "/cgi-bin/operator/transmit");
                WebRequestData postData = new WebRequestData(part);
                // The declared boundary "--myboundary" is written in the body with a further "--"
                // prefix, as in the header bytes above.
                postData.ContentType = @"multipart/form-data; boundary=--myboundary";

                WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);

                // Each queued frame becomes its own POST, sent over the reused connection to cut
                // per-frame setup cost.
                this.conn2Cam.DownloadString(webRequest, postData, null, null);
            }
        }
    }

    /// <summary>
    /// <see cref="FrameProviderBase7.PushSoundFrame"/>
    /// </summary>
    protected override void PushSoundFrame(RawSoundFrame sourceFrame)
    {
        // Frames are only buffered here; they are sent from the PlaybackLoop loop.
        this.outputSoundQueue.Enqueue(sourceFrame);
    }

    #endregion
}
