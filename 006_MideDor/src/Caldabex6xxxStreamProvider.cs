/*
 * Builds a session for the camera's proprietary protocol and then hands control to the base
 * Connect, which starts that session's stream. Connect splits the configured address into host and
 * HTTP port and picks video-only or video-with-audio from the sound flag. It then picks the media
 * port for the session: 34567, unless the camera's root web page has a "var hostport=" line with a
 * value that parses as an integer. The URL path overrides return null.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Video;

/// <summary>
/// Класс для извлечения видеокадров камеры через протокол Caldabex.
/// </summary>
public class Caldabex6xxxStreamProvider : StreamProviderBase2
{
      public Caldabex6xxxStreamProvider(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        :base(conParams, subParams)
    {
    }

    /// <summary>
    /// Session has to be assigned before base.Connect, because the base implementation calls
    /// ConnectAndStartTheStream on it.
    /// </summary>
    protected override bool Connect(CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.First, conParams.Address);
        // int.Parse throws if the address gives a non-numeric port part; "80" is used only when
        // there is no port part.
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Second, "80"));

        // The None value is always replaced by one of the two branches below.
        var streamType = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Video.v6StreamType.None;
        if (conParams.IsSoundOn)
            streamType = v6StreamType.VideoAndAudio;
        else
            streamType = v6StreamType.VideoOnly;

        // This default is kept when _GetMediaPort returns null or text that does not parse as an
        // integer.
        var port = 34567;
        int mediaPort;
        if (int.TryParse(_GetMediaPort(), out mediaPort))
            port = mediaPort;

        // The session gets the media port chosen above, not the HTTP port stored in _port.
        Session = new CaldabexSession(
                                       Credentials2,
                                       host,
                                       port,
                                       conParams.IsNarrow,
                                       streamType,
                                       subParams.StreamType,
                                       conParams.Id, conParams.IsIpv6Enabled);

        return base.Connect(ct);
    }

    protected override string GetVideoUrlPath()
    {
        return null;
    }

    protected override string GetAudioUrlPath()
    {
        return null;
    }

    /// <summary>
    /// Downloads the root page at the configured address and returns the hostport value, read
    /// between '=' and ';', from the first line containing "var hostport=". It returns null if the
    /// page cannot be fetched, if no line matches, or if any exception occurs, so the caller keeps
    /// its default port.
    /// </summary>
    private string _GetMediaPort()
    {
        try
        {
            // The address is used as given, so any port it includes goes into the URL.
            var addr = string.Format(@"http://{0}/", conParams.Address);

            string[] newGarbageArray = CameraHttpClient3.GetTextOfFullWebPage(Credentials2, addr);

            if (newGarbageArray == null)
            {
                Logger.Log("Не удалось определить порт. Будет установлен порт по умолочанию");
                return null;
            }
            foreach (string garbage in newGarbageArray)
            {
                if (garbage.Contains("var hostport="))
                    return StringHelper.GetFieldValue(garbage, @"hostport", new[] { '=' }, new[] { ';' });
            }

            return null;
        }
        catch (System.Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при определении медиапорта. Будет установлен порт по умолчанию");
            return null;
        }
    }
}
