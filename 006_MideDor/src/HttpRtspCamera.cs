/*
 * Builds the camera's HTTP stream address and lets the base class open the connection from it.
 * OpenStream takes the host and port from the configured address, with port 80 as the default, and
 * picks a path by stream type. It then sets ContentBase and calls the base OpenStream, which sends
 * the request to that host and port. The main and extra streams both use the same path string.
 */
using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;
using System.Threading;

/// <summary>
/// Класс работы с RTSP-потоком камер через HTTP-запрос
/// </summary>
public class HttpRtspCamera : RtspClientBase11
{
   #region Конструктор
   public HttpRtspCamera( ConnectionParameters conParams, SubStreamParameters subParams )
       : base(conParams, subParams)
   {
   }

   #endregion

   #region Реализация virtual абстрактных методов
   protected override bool OpenStream( CancellationToken token)
   {               
      // The third argument is passed as the default value, so the whole configured address is used
      // for the host part.
      host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
      // int.Parse throws if the port part is not a plain number; the default is "80".
      port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.PORT, "80"));
      // Определяемся с нужным нам каналом
      if (subParams.StreamType == Gardalor.StreamTypes.Main)
         Path2 = GetMainStreamPath();
      else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
         Path2 = GetSubStreamPath();
      // Формируем адрес источника данных
      ContentBase = string.Format("http://{0}:{1}{2}",
                 host, port, Path2);

      // This must come after host, port and ContentBase are set, because the base OpenStream
      // builds the GET line from ContentBase and connects to host and port.
      return base.OpenStream( token);
   }

   protected string GetMainStreamPath()
   {
      return "/livestream/13?action=play&media=video_data";
   }

   protected string GetSubStreamPath()
   {
      return "/livestream/13?action=play&media=video_data";
   }
   #endregion

   #region SetCameraSettings

   public static void SetCameraSettings( ConnectionParameters conParams, SubStreamParameters subParams )
   {
      NetworkCredential MyNetworkCredential = new NetworkCredential( conParams.Login, conParams.Password );
      string addr = NetworkAddressHelper.GetAddressPart(
           conParams.Address, AddressPart.Host, conParams.Address );
      int camPort = int.Parse( NetworkAddressHelper.GetAddressPart(
         conParams.Address, AddressPart.PORT, "80" ) );
   }
   #endregion
}
