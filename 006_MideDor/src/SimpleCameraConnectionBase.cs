/*
 * Uses the same connection logic as the other camera base, but over SoundCameraStream and with an
 * RtspStreamSource9 session. Connect maps the sound and IsCamMDEnabled flags to a
 * NetworkStreamType, creates the session with the login, address, path and transport options, and
 * returns whatever StartSession reports.
 */
using System.Threading;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

using Gardalor.RealTimeFrameProviding;

public abstract class SimpleCameraConnectionBase : SoundCameraStream
{
    /// <summary>
    /// Инициализация посредника управления подпотоками
    /// </summary>
    /// <param name="conParams">Параметры подключения</param>
    /// <param name="subParams">Параметры подпотоков</param>
    public SimpleCameraConnectionBase(ConnectionParameters conParams,
                          SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Создание подключения с потоком
    /// </summary>
    protected override bool Connect(CancellationToken ct)
    {
        // The initial None is always replaced, because one of the two branches below assigns a
        // type in every case.
        NetworkStreamType nstType = NetworkStreamType.None;

        if (conParams.IsSoundOn)
        {
            nstType = NetworkStreamType.VideoAndAudio;
        }
        else
        {
            nstType = NetworkStreamType.VideoOnly;
        }

        // With IsCamMDEnabled set, video plus audio becomes VideoaAndAudioAndMetadata and video
        // alone becomes VideoAndMetadata.
        if (conParams.IsCamMDEnabled)
        {
            if (nstType == NetworkStreamType.VideoAndAudio)
            {
                nstType = NetworkStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                nstType = NetworkStreamType.VideoAndMetadata;
            }
        }
        // There is no try/catch here, so constructor or start exceptions reach the caller instead
        // of becoming false.
        Session = new RtspStreamSource9(conParams.Login, conParams.Password, nstType
                         , host, port, Path2, conParams.IsNarrow
                         , EnableFrameDecoding
                         , UseTcp
                         , EnableKeepAlive
                         , EnableRetransmission
                         , EnableDiscovery
                         , conParams.IsIpv6Enabled
                       );
        return Session.StartSession();
    }
}
