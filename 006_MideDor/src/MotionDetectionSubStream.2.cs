/*
 * Detects motion by switching on the camera's TCP event notification and motion detector over HTTP
 * and reading the enabled zones. It then holds a TCP connection to the camera's notify listen port
 * and turns each event message into motion-started or motion-stopped calls. OpenConnection drives
 * setup: it resets zone state and runs InitializeDetection, which reads the zones and replaces
 * cameraHttpPort with the listen port; only after that does it connect the socket.
 * ReceiveMotionEvents then loops over delimited messages: zoneidx/pos messages update zone
 * geometry, and zonebit messages list the zones in motion. Zone keys are zone indices as strings,
 * so both message types and ReadZones refer to the same entries, and all coordinates are scaled
 * into 0–1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using Basic.Utils.Network;
using Basic.Device.CameraService;
using Basic.Parser;
using Gardalor.RealTimeFrameProviding;
using System.Windows;
using IncomingBorder = MideDor.DevCon.Melradex.Basic.Parser.IncomingBorder;

/// <summary>Класс, обеспечивающий детектирование движения</summary>
public class MotionDetectionSubStream : MotionDetectionBase {
    private TcpClient socketForServer;
    /// <summary>
    /// Maps a zone index string to its normalized zone; filled by ReadZones at setup and
    /// overwritten by zoneidx messages.
    /// </summary>
    private Dictionary<string, DetectionZone> detectionZones;
    /// <summary>
    /// Holds the zone indices flagged by the current message only; it is emptied after each
    /// message.
    /// </summary>
    private List<string> zonesWithMD;
    /// <summary>
    /// Records whether motion was last reported, so OnMotionStopped fires once per transition and
    /// not on every quiet message.
    /// </summary>
    private bool wasMotionDetected;

    /// <summary>
    /// Maps camera coordinates to 0–1, e.g. 4999.5 / 9999 = 0.5 and 9999 / 9999 = 1.
    /// </summary>
    public double NormalizeX(double posX) {
        return posX / DetectionZone.MaxX;
    }
    public double NormalizeY(double posY) {
        return posY / DetectionZone.MaxY;
    }

    public MotionDetectionSubStream(
        ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
    }

    /// <summary>Настройка и подключение</summary>
    protected override bool OpenConnection() {
        cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // The HTTP port defaults to 80 when the address has none; InitializeDetection later
        // replaces it with the notify listen port.
        cameraHttpPort = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        detectionZones = new Dictionary<string, DetectionZone>();
        zonesWithMD = new List<string>();
        wasMotionDetected = false;
        if(String.IsNullOrEmpty(InitializeDetection()))   // залезет в камеру и проверит, есть ли там тридетектор. Если нету, то закрывает себя
            return false;
        streamSessionId = Guid.NewGuid();
        subStreamID = 0;
        socketForServer = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        // Connects to cameraHttpPort, which InitializeDetection has already set to the TCP listen
        // port, not to the HTTP port read above.
        socketForServer.Connect(cameraHost, cameraHttpPort);
        return true;
    }

    /// <summary>Действия в случае завершения сессии</summary>
    protected override void CloseConnection() {
        // Both handles are nulled after closing, so a second call, or a call before
        // OpenConnection, does nothing.
        if(networkStream != null) {
            networkStream.Close();
            networkStream = null;
        }
        if(socketForServer != null) {
            socketForServer.Close();
            socketForServer = null;
        }
    }

    /// <summary>Получение и обработка ответа</summary>
    protected override void ReceiveMotionEvents() {
        byte[] beginBorder = new byte[] { 0x44, 0x4F, 0x4F, 0x46, 0x54, 0x45, 0x4E }; // DOOFTEN
        networkStream = socketForServer.GetStream();
        // The same marker is passed as start and end border, so each ReadNext returns the bytes
        // between consecutive markers.
        var parser = new StreamDataReader(networkStream, beginBorder, beginBorder, IncomingBorder.NoBorders);
        // The loop ends only through an exception, either from the stream or from the empty-read
        // check below.
        while(true) {
            var bytes = parser.ReadNext();
            if(bytes == null || bytes.Length == 0)
                throw new SubStreamException("Ganz_ZN_NH_DetectionSubStream. Парсер возвратил пустой массив.");
            string strResult = Encoding.ASCII.GetString(bytes);

            // zonebit is checked first, so a message with both key sets is treated only as a
            // motion bitmask.
            if(strResult.Contains("zonebit")) {
                int zonebit = Int32.Parse(HeaderValueReader.GetValue(strResult, "zonebit", new char[] { '=' }, new char[] { '&' }));
                for(int i = 0; i < 8; i++) {
                    // >> binds tighter than &, so this is (zonebit >> i) & 1; e.g. zonebit=5
                    // (binary 101) flags zones "0" and "2", and bits above the eighth are ignored.
                    byte checkedBits = (byte)((0x000000000000000001 & zonebit >> i));
                    if(checkedBits == 1) {
                        zonesWithMD.Add(i.ToString());
                    }
                }
            } else if(strResult.Contains("zoneidx") && strResult.Contains("pos")) {
                string zoneID = HeaderValueReader.GetValue(strResult, "zoneidx", new char[] { '=' }, new char[] { '&' });
                // The pos value runs up to the next '.', and is split at commas into x:y corners;
                // the first and third are used as opposite corners, e.g.
                // "100:200,500:200,500:600,100:600" gives x 100–500 and y 200–600 before scaling.
                // Fewer than three entries throws IndexOutOfRangeException.
                string position = HeaderValueReader.GetValue(strResult, "pos", new char[] { '=' }, new char[] { '.' });
                string[] positions = position.Split(',');
                double posXStart = Double.Parse(positions[0].Substring(0, positions[0].IndexOf(":")));
                double posYStart = Double.Parse(positions[0].Substring(positions[0].IndexOf(":") + 1, positions[0].Length - positions[0].IndexOf(":") - 1));
                double posXEnd = Double.Parse(positions[2].Substring(0, positions[2].IndexOf(":")));
                double posYEnd = Double.Parse(positions[2].Substring(positions[2].IndexOf(":") + 1, positions[2].Length - positions[2].IndexOf(":") - 1));
                detectionZones[zoneID] = new DetectionZone(
                    NormalizeX(posXStart), NormalizeX(posXEnd),
                    NormalizeY(posYStart), NormalizeY(posYEnd));
            }
            // This runs after every message, so a geometry-only message leaves zonesWithMD empty
            // and can end a motion period.
            if(zonesWithMD.Count > 0) {
                wasMotionDetected = true;
                List<Rect> zones = new List<Rect>();
                for(int i = 0; i < zonesWithMD.Count; i++) {
                    // Flagged zones with no known geometry are skipped, so OnMotionDetected can
                    // receive an empty array.
                    if(detectionZones.ContainsKey(zonesWithMD[i])) {
                        zones.Add(new Rect(detectionZones[zonesWithMD[i]].Left,
                            detectionZones[zonesWithMD[i]].Top,
                            detectionZones[zonesWithMD[i]].Width,
                            detectionZones[zonesWithMD[i]].Height));
                    }
                }
                Rect[] zns = new Rect[zones.Count];
                zones.CopyTo(zns);
                OnMotionDetected(zns);
            } else if(wasMotionDetected) {
                wasMotionDetected = false;
                OnMotionStopped();
            }
            // Each zonebit message stands alone: zones count as moving only while messages keep
            // flagging them.
            zonesWithMD.Clear();
        }
    }

    /// <summary>Инициализация детектирования</summary>
    protected override string InitializeDetection() {
        // Errors, including a non-numeric port, are logged and returned as null, which makes
        // OpenConnection return false.
        try {
            string realPortNumberStr = ReadTcpListenPort();
            if(String.IsNullOrEmpty(realPortNumberStr))
                return null;
            // After this, cameraHttpPort holds the listen port, so any later HTTP request built
            // from it would go to that port.
            cameraHttpPort = Int32.Parse(realPortNumberStr);
            return "OK";
        } catch(Exception ex) {
            Logger.LogError(ex, "");
            return null;
        }
    }

    protected override string GetAuthHeader() { return null; }

    private void ReadZones(Dictionary<string, string> settings) {
        try {
            // Zones are numbered 0 to nbrofzone-1 and keyed by that index, matching the bit
            // positions in zonebit messages. A missing key or bad value throws and is logged,
            // which keeps the zones read so far and skips the whole-frame default.
            int zoneNbr = Int32.Parse(settings["MD.Ch0.nbrofzone"]);
            for(int i = 0; i < zoneNbr; i++) {
                if(settings["MD.Ch0.Z" + i.ToString() + ".enable"] == "yes") {
                    // Parsed the same way as pos in ReceiveMotionEvents: the first and third x:y
                    // corners bound the zone.
                    string[] positions = settings["MD.Ch0.Z" + i.ToString() + ".position"].Split(',');
                    double posXStart = Double.Parse(positions[0].Substring(0, positions[0].IndexOf(":")));
                    double posYStart = Double.Parse(positions[0].Substring(positions[0].IndexOf(":") + 1, positions[0].Length - positions[0].IndexOf(":") - 1));
                    double posXEnd = Double.Parse(positions[2].Substring(0, positions[2].IndexOf(":")));
                    double posYEnd = Double.Parse(positions[2].Substring(positions[2].IndexOf(":") + 1, positions[2].Length - positions[2].IndexOf(":") - 1));
                    detectionZones.Add(i.ToString(), new DetectionZone(
                        NormalizeX(posXStart), NormalizeX(posXEnd),
                        NormalizeY(posYStart), NormalizeY(posYEnd)));
                }
            }
            // With no enabled zone, zone "0" covers the whole frame. Its bounds are normalized
            // like those of the other zones.
            if(detectionZones.Count == 0) {
                detectionZones.Add("0", new DetectionZone(
                        NormalizeX(DetectionZone.MinX), NormalizeX(DetectionZone.MaxX),
                        NormalizeY(DetectionZone.MinY), NormalizeY(DetectionZone.MaxY)));
            }
        } catch(Exception ex) {
            Logger.LogError(ex, "Во время определения настроек детектируемых зон возникла ошибка");
        }
    }

    private string ReadTcpListenPort() {
        try {
            string response = CameraHttpClient.GetString(Credentials, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.enable"));
            // Any response containing "no" counts as disabled and triggers the update that enables
            // TCP notification.
            if(response.Contains("no")) {
                CameraHttpClient.GetString(Credentials, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=update&group=Event.Notify.tcp&enable=yes")); // событие TCP Server
            }
            // определим настройки детектора движения
            var settings = CameraHttpClient.GetParameters(Credentials, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=list&group=MD"));
            // Both keys must be present; otherwise the exception thrown below is caught and an
            // empty string is returned.
            if(settings.ContainsKey("MD.enable") && settings.ContainsKey("MD.Ch0.nbrofzone")) {
                if(settings["MD.enable"] == "no") {       // при необходимости включим детектор движения 
                    CameraHttpClient.GetString(Credentials, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=update&group=MD&enable=yes"));
                } // определим зоны
            } else {
                throw new Exception("Не удалось проверить настройки детектора движения.");
            }
            // ReadZones catches its own errors, so a bad zone setting does not stop the port
            // lookup.
            ReadZones(settings);
            // определим номер порта
            response = CameraHttpClient.GetString(Credentials, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.listenport"));
            // Takes everything after the first '=', e.g. "Event.Notify.tcp.listenport=5000" gives
            // "5000"; without '=', IndexOf returns -1 and the whole response is returned.
            return response.Substring(response.IndexOf("=") + 1, response.Length - response.IndexOf("=") - 1);
        } catch(Exception ex) {
            Logger.LogError(ex, "Во время считывания настроек детектора возникла ошибка");
            return String.Empty;
        }
    }
}
