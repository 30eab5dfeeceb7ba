/*
 * Reports motion in a camera's detection zones to the frame-provider base. OpenStream reads the
 * enabled zones from the camera, or writes and uses one full-frame default zone when none are
 * found, then opens a byte-stream receiver for motion events. PlaybackLoop starts a background
 * thread that re-reads the zones every minute, then runs the receiver, whose chunks go to
 * Dispatch_v10Metadata. Each chunk's five per-zone words become zone numbers, which are matched
 * against the cached zones to build rectangles. Once playback runs, the zone list shared by the
 * refresh thread and dispatch is touched only under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using Basic.Data;
using Basic.Utils.Network;
using System.Windows;
using System.Xml;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Linq;

public class MotionZoneProvider : FrameProviderBase9
{
    private ArGV2ByteStreamReceiver _receiver;
    private volatile bool _isStarted;
    private Thread _getMotionAreasThread;
    private List<MotionZone> _motionAreas;
    private int _checkingInterval;
    private string notifyStreamPath;
    private string notifyStreamUrl;
    public MotionZoneProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) 
    {
        // The 15-second value is handed to the receiver as its timeout argument.
        _checkingInterval = 15000;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        _motionAreas = new List<MotionZone>();
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        notifyStreamPath = "/config/notify_stream.cgi";

        notifyStreamUrl = string.Format("http://{0}:{1}{2}", ipAddress, port, notifyStreamPath);
        EstablishMotionAreas_Or_Default(); // получаем зоны из камеры
        // The flag stays false until PlaybackLoop. The refresh thread is created here but not
        // started, and the receiver is only opened, so no events are read yet.
        _isStarted = false;

        _getMotionAreasThread = new Thread(GetMotionAreasSafe);
        _getMotionAreasThread.IsBackground = true;
        // 0x8A goes in as camNumber and IsNarrow as the long-polling flag.
        _receiver = new ArGV2ByteStreamReceiver(credentials, ipAddress, port, IsNarrow, _checkingInterval, EanStreamType.MotionDetection, 0x8A);

        return _receiver.Open();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // The flag must be set before the thread starts. GetMotionAreasSafe checks it on entry and
        // would return at once if it were still false.
        _isStarted = true;
        _getMotionAreasThread.Start();
        // The receiver reads until the stream ends or the token is cancelled, so it comes after the refresh thread.
        _receiver.StartReceiving(null, null, Dispatch_v10Metadata, token);
    }

    protected override void ClearSources()
    {
        // Clearing the flag ends the refresh loop at its next check, which can be up to a minute
        // away because of the wait between refreshes.
        _isStarted = false;

        if(_receiver != null)
        {
            _receiver.Close();
            _receiver = null;
        }

        if (_getMotionAreasThread != null)
            _getMotionAreasThread.StopThread();
    }

    /// <summary>
    /// Обрабатывает кусок данных, полученный с камеры
    /// </summary>
    /// <param name="bytes"></param>
    private void Dispatch_v10Metadata(ByteDataChunk bytes)
    {
        // A chunk shorter than 28 bytes past its begin offset makes the stride read throw, and
        // that exception is not caught here.
        List<int> motionStrides = GetMotionStridesNumberOrThrowException(bytes);
        Rect[] rects;
        List<Rect> currentMotionAreas = new List<Rect>();

        // Zone numbers with no cached enabled zone are skipped. Non-zero words for unknown zones
        // can therefore still call OnMotionDetected with an empty array. Only a chunk whose five
        // words are all zero reports no motion.
        if (motionStrides.Count > 0)
        {
            lock(_motionAreas)
            {
                foreach (var number in motionStrides)
                {
                    var locked_number = number;
                    var motionArea = _motionAreas.Find(m => m.Index == locked_number);

                    if (motionArea != null)
                        currentMotionAreas.Add(new Rect(motionArea.Left, motionArea.Top, motionArea.Width, motionArea.Height));    
                }
            }

            rects = currentMotionAreas.ToArray();
            base.OnMotionDetected(rects);
            currentMotionAreas.Clear();
            rects = null;
            return;
        }
        
        base.OnNoMotionDetected();
    }

    /// <summary>
    /// Treats the five 32-bit words at chunk bytes 8 to 27 as per-zone flags, where any non-zero
    /// word marks that zone. Example: if only bytes 16 to 19 are non-zero, i is 2 and the result is
    /// [3]. Byte order does not matter because only zero is tested.
    /// </summary>
    private List<int> GetMotionStridesNumberOrThrowException(ByteDataChunk bytes)
    {
        byte[] buffer = new byte[4];
        int movStridesOffset = 4 * 2; // начало зон детекции с 8
        int strideCount = 5; // всего зон детекции 5

        List<int> movingStrides = new List<int>();
        
        //процесс преобразования битов в камер в номера зон детекции
        for( int i = 0;  i < strideCount; i++)
        {
            Buffer.BlockCopy(bytes.Buffer, bytes.BeginOffset + movStridesOffset + buffer.Length*i, buffer, 0, buffer.Length);
            //если зона не сработала, продолжим цикл
            if(BitConverter.ToInt32(buffer,0) == 0) continue;
            // иначе значит зона детекции сработала, формируем результирующий массив
            movingStrides.Add(i + 1); // зоны детекции на камере начинаюстя с 1
        }
        return movingStrides;
    }

    /// <summary>
    /// Обновляем зоны детекции и записываем в соответствующий массив.
    /// </summary>
    private void GetMotionAreasSafe()
    {
        // The first refresh happens as soon as the thread starts, repeating the read already done
        // in OpenStream. After that it repeats every 60 seconds while the flag holds.
        while (_isStarted)
        {
            GetMotionAreas();
            ThreadHelper.Wait(60000); // раз в минуту возвращаем контроль
        }
    }

    private void GetMotionAreas()
    {
        // Any failure, such as a failed request or a reply that does not parse, is logged and
        // swallowed. When it happens before the lock, the previously cached zones stay as they
        // were.
        try
        {
        string url = string.Format("http://{0}:{1}{2}", ipAddress, port, "/cgi-bin/cgiStream?video=2&xml=<CMD>00060202</CMD>");

        string deviceResponse = CameraHttpClient3.SendRequest(credentials, url);

        XmlDocument doc = new XmlDocument();
        // With no resolver, external resources referenced by the camera reply are not resolved.
        doc.XmlResolver = null;
        doc.LoadXml(deviceResponse);
        XmlNamespaceManager mgr;
        mgr = new XmlNamespaceManager(doc.NameTable);

        XmlNodeList nodeList;
        XmlNode tmpEnableNode, currentApexNode;
        string tmpNodeName = string.Empty;

        nodeList = doc.GetElementsByTagName("MOTIONAREA");

        lock (_motionAreas)
        {
            // Dispatch_v10Metadata waits on the same lock while the list is being cleared and
            // refilled.
            _motionAreas.Clear();

            foreach (XmlNode tmpMotionAreaNode in nodeList)
            {
                tmpNodeName = tmpMotionAreaNode.FirstChild.InnerText; // Имя ноды <MOTIONAREA> является одновременно номером зоны.

                // Также нам нужно прочитать координаты и "рабочесть" детектора

                tmpEnableNode = tmpMotionAreaNode.SelectSingleNode("./ENABLE", mgr);
                currentApexNode = tmpMotionAreaNode.SelectSingleNode("./POLYGON/APEX", mgr);


                if (currentApexNode == null || tmpEnableNode == null) continue; // если нет тэга координат зоны и тэга определения "рабочести" значит идем дальше


                // The check is an exact, case-sensitive match on "TRUE"; any other text leaves the
                // zone out.
                if (tmpEnableNode.InnerText != "TRUE") continue; // если детектор не активен, идем дальше

                MotionZone tmpMotionArea = GetMotionAreaFromString(tmpNodeName, currentApexNode.InnerText);

                if (tmpMotionArea != null)
                    _motionAreas.Add(tmpMotionArea);
            }
        }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Ошибка при обновлении зон детекции");
        }
    }

    private MotionZone GetMotionAreaFromString(string MotionAreaNumberString, string MotionAreaApexString)
    {
        try
        {
            // The zone number is the first single digit found in the name, so "MD1" gives 1.
            Regex regexp = new Regex(@"\d", RegexOptions.IgnoreCase);
            Match match = regexp.Match(MotionAreaNumberString);
            int motionAreaNumber = int.Parse(match.ToString());

            // Each apex is a hex x,y pair with 2 to 4 characters per value. The zone becomes the
            // bounding box of all pairs, found as the minimum and maximum of x and of y.
            regexp = new Regex(@"0x(\w){2,4},0x(\w){2,4}", RegexOptions.IgnoreCase);
            MatchCollection matches = regexp.Matches(MotionAreaApexString);

            // The extremes are seeded at opposite ends of the 0..65535 range so the first pair
            // sets them. If no pair parses, the minimums stay at 65535 and the maximums at 0.
            double minLeft = 65535D;
            double maxRight = 0D;
            double minTop = 65535D;
            double maxBottom = 0D;

            int left, top;

            foreach (Match mm in matches)
            {
                try
                {
                    string[] leftTop = mm.Value.Split(new char[] { ',' });
                    if (leftTop.Length < 2) continue;
                    // Remove(0, 2) strips the "0x" prefix, which NumberStyles.HexNumber does not
                    // accept.
                    leftTop[0] = leftTop[0].Remove(0, 2);
                    leftTop[1] = leftTop[1].Remove(0, 2);

                    left = int.Parse(leftTop[0], NumberStyles.HexNumber);
                    top = int.Parse(leftTop[1], NumberStyles.HexNumber);

                    if (left < minLeft)
                        minLeft = left;
                    if (left > maxRight)
                        maxRight = left;

                    if (top < minTop)
                        minTop = top;
                    if (top > maxBottom)
                        maxBottom = top;
                }
                catch (Exception ex)
                {
                    // A bad pair is logged and skipped; the remaining pairs still define the box.
                    Logger.Error(ex, "Исключение при обработке вершин зоны детекции");
                }
            }

            // Example with the default apex string: pairs (0,0), (0,65535), (65535,65535) and
            // (65535,0) give minimums 0 and maximums 65535, which Normalize turns into 0 and 1.
            return new MotionZone(motionAreaNumber,
                Normalize(minLeft), Normalize(minTop),
                Normalize(maxRight), Normalize(maxBottom), 1, 1);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Исключение при создании зоны детекции");
            return null;
        }
    }

    // точно не знаем сколько зон детекции на камере: сначала читаем зоны с камеры, и если их нет, то выставляем зону детекции по умолчанию
    private void EstablishMotionAreas_Or_Default()
    {
        // Runs synchronously in OpenStream before the refresh thread or receiver is started, so
        // nothing else reads the list yet when the count is checked and the default is added.
        GetMotionAreas();
        if (_motionAreas.Count == 0)
            SetDefaultMotionArea();
    }

    private void SetDefaultMotionArea()
    {
        try
        {
            // Writes zone MD1 on channel 1 with sensitivity 5 and a polygon spanning the whole
            // 0..0xffff range, then mirrors it locally from the same apex string. If the request
            // throws, the local zone is not added.
            string url = string.Format("http://{0}:{1}{2}",
               ipAddress, port,
               "/cgi-bin/cgiStream?video=2&xml=<CMD>00060201<CHANNEL>1<MOTIONAREA>MD1<ENABLE>TRUE</ENABLE><NAME>MD1</NAME><SENSITIVITY>5</SENSITIVITY><POLYGON>1<APEX>0x00,0x00:0x00,0xffff:0xffff,0xffff:0xffff,0x00</APEX></POLYGON> </MOTIONAREA></CHANNEL></CMD>");
            CameraHttpClient3.SendRequest(credentials, url);

            MotionZone tmpMotionArea = GetMotionAreaFromString("1", "0x00,0x00:0x00,0xffff:0xffff,0xffff:0xffff,0x00");
            if(tmpMotionArea != null)
                _motionAreas.Add(tmpMotionArea);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Ошибка при установке зоны по умолчанию");
        }
    }

    public double Normalize(double value)
    {
        // Maps raw camera coordinates to 0..1. For example, 32768 becomes about 0.5 and 65535
        // becomes 1.
        return value / 65535D;
    }

    #region Not using

        protected string GetRequestPath()
        {
            return null;
        }

        protected string GetRequestQuery()
        {
            return null; // так как не используется
        }
    #endregion

}
