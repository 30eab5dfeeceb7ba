/*
 * Drives an HTTP-controlled network camera through its CGI pages: a pan/tilt controller that reads
 * preset names and sends preset, home, step and click-to-move commands, a relay output controller,
 * a polling monitor that raises events when GPIO input lines change, and a controller that turns
 * the camera's three motion-detection cells into normalized rectangles. Every device request goes
 * through HttpDeviceHelper.GetTextWithOptions with the stored credentials. The input monitor fills
 * CurrentStates in OpenStream before PlaybackLoop compares each poll against it, and ClearSources
 * empties both dictionaries between runs. The motion controller fills its cell dictionary in
 * EnableMotionDetection and refreshes it from the thread pool when IntervalTimer reports that 60
 * 000 ms have passed, with a lock shared by the reader and the refresher.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;

internal partial class PtzCameraControl2 : PtzControllerBase
{
    public PtzCameraControl2(string ipAddr, string login, string passw) : base(ipAddr, login, passw) { } 

    /// <summary>
    /// Rebuilds PresetNames from GetPTZ.cgi in two passes over the same text: the first counts
    /// occurrences of "PName" to size the array, the second reads one field per occurrence. It then
    /// declares step moves in every direction and no continuous moves. With the sample response
    /// above, only the PName1 to PName3 lines contain "PName", so the array gets three entries.
    /// </summary>
    public override void Reinitialization()
    {
        // 1. список пресетов: путь к странице, которая используется в веб-интерфейсе
        string urlForPresets = string.Format("{0}GetPTZ.cgi",
           BaseUrl);

        // здесь приходит ответ (все нужные записи находятся внутри кавычек < ">):
        // 
        // Name_00 = ""
        // P00Name = "P01"
        // PName1 = "pr1"
        // PName2 = "pr2"
        // PName3 = "pr3"

        string respTxt = HttpDeviceHelper.GetTextWithOptions(Credentials, urlForPresets);
        // n counts matches; it is reset and reused as the write position in the second loop.
        int n = 0;
        string tmpStr = respTxt;

        int index = 0;
        while (true)
        {
            // The search always starts at 0 on the shortened copy; cutting past each match
            // guarantees progress, so the loop ends when no "PName" is left.
            index = tmpStr.IndexOf("PName", 0);
            if (index == -1)
                break;

            tmpStr = tmpStr.Substring(index + "PName".Length);
            n++;
        }

        // Both loops run the same search over the same starting text, so the second loop fills
        // exactly n slots.
        PresetNames = new string[n];
        n = 0;

        while (true)
        {
            int index2 = respTxt.IndexOf("PName", 0);
            if (index2 == -1)
                break;

            // GetFieldValue is given the remaining text, whose first "PName" is the match at
            // index2, with '=' as the opening and '<' as the closing delimiter; cutting respTxt
            // afterwards brings the next entry to the front.
            PresetNames[n] = respTxt.GetFieldValue("PName", new char[] { '=' }, new char[] { '<' });
            n++;

            respTxt = respTxt.Substring(index2 + "PName".Length);
        }

        Capabilities.MoveToSupports = true;
        Capabilities.HomePositionSupports = true;
        Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;
        Capabilities.SupportedStepMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)0xFF; // все направления
    }

    /// <summary>
    /// Returns the array reference built by the last Reinitialization, so callers see the same
    /// instance.
    /// </summary>
    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    /// <summary>
    /// pointIndex must fall within PresetNames, which means LoadPresets has to run first. The
    /// preset name is appended directly after the index in the Dir value.
    /// </summary>
    public override void SetPresetPosition(int pointIndex)
    {
        // Example: pointIndex 1 with PresetNames[1] equal to "pr2" produces
        // "SetPTZ.cgi?Dir=Point1pr2".
        string url = string.Format("{0}SetPTZ.cgi?Dir=Point{1}{2}",
            BaseUrl, pointIndex,
            PresetNames[pointIndex]);

        HttpDeviceHelper.GetTextWithOptions(Credentials, url);
    }

    public override void MoveToHome()
    {
        string url = string.Format("{0}SetPTZ.cgi?Dir=Home",
            BaseUrl);
        HttpDeviceHelper.GetTextWithOptions(Credentials, url);
    }

    /// <summary>
    /// Sends the pan command before the tilt command, with a 100 ms pause after each; when both
    /// angles are zero the builder returns null and nothing is sent.
    /// </summary>
    public override void StepMove(int panAngle, int tiltAngle)
    {
        string[] urls = CommandsForLeftRightAndTilt( panAngle, tiltAngle);
        if (urls == null)
            return;
        for (int i = 0; i < urls.Length; i++)
        {
            HttpDeviceHelper.GetTextWithOptions(Credentials, urls[i]);
            ThreadHelper.SleepSafely(100); // пауза между командами
        }
    }

    public override void MoveTo(System.Drawing.Point destination, System.Drawing.Size wndSize)
    {
        // step в команде будет определяться как относительное расстояние точки относительно центра
        // окна, т. е. смещаем столько, насколько щелкнули. SetPTZ.cgi?Up860=35&Right860=49&Dir=GoUpRight
        int halfWidth = wndSize.Width / 2;
        int halfHeight = wndSize.Height / 2;

        // Offsets are taken from the window centre, with Y flipped so that a click above the
        // centre gives a positive destY.
        int destX = destination.X - halfWidth;
        int destY = halfHeight - destination.Y;

        //вычисляем относительные координаты желаемой точки по модулю
        int panAngle = Math.Abs(21 * destX / halfWidth);
        // Scales each offset so the window edge maps to 21 (pan) or 17 (tilt); integer division
        // truncates before Abs. Example: 640x480 window, click at (480,120): destX 160, destY 120,
        // pan 21*160/320 = 10, tilt 17*120/240 = 8, giving GoUpRight with Up860=8 and Right860=10.
        int tiltAngle = Math.Abs(17 * destY / halfHeight);

        // The axis-only branches below run only when one offset is exactly zero, so they never
        // overwrite a diagonal command; they reuse the diagonal Dir values with the zero offset
        // written out.
        string cmd = string.Empty;
        if (destX > 0 && destY > 0)
            cmd = string.Format("{0}SetPTZ.cgi?Up860={1}&Right860={2}&Dir=GoUpRight", BaseUrl, tiltAngle, panAngle);
        else if (destX > 0 && destY < 0)
            cmd = string.Format("{0}SetPTZ.cgi?Down860={1}&Right860={2}&Dir=GoDownRight", BaseUrl, tiltAngle, panAngle);
        else if (destX < 0 && destY > 0)
            cmd = string.Format("{0}SetPTZ.cgi?Up860={1}&Left860={2}&Dir=GoUpLeft", BaseUrl, tiltAngle, panAngle);
        else if (destX < 0 && destY < 0)
            cmd = string.Format("{0}SetPTZ.cgi?Down860={1}&Left860={2}&Dir=GoDownLeft", BaseUrl, tiltAngle, panAngle);

        //если по только одной из осей движемся, то в смещении по другой оси явный 0 подставляем
        if (destX > 0 && destY == 0)
            cmd = string.Format("{0}SetPTZ.cgi?Up860={1}&Right860={2}&Dir=GoUpRight", BaseUrl, tiltAngle, panAngle);
        else if (destX < 0 && destY == 0)
            cmd = string.Format("{0}SetPTZ.cgi?Down860={1}&Left860={2}&Dir=GoDownLeft", BaseUrl, tiltAngle, panAngle);
        else if (destX == 0 && destY > 0)
            cmd = string.Format("{0}SetPTZ.cgi?Up860={1}&Right860={2}&Dir=GoUpRight", BaseUrl, tiltAngle, panAngle);
        else if (destX == 0 && destY < 0)
            cmd = string.Format("{0}SetPTZ.cgi?Down860={1}&Left860={2}&Dir=GoDownLeft", BaseUrl, tiltAngle, panAngle);

        // cmd stays empty only for a click exactly at the centre, where both offsets are zero and
        // no request is sent.
        if (!string.IsNullOrEmpty(cmd))
            HttpDeviceHelper.GetTextWithOptions(Credentials, cmd);
    }

    /// <summary>
    /// Формируем массив команд на движение по двум осям
    /// </summary>
    /// <param name="panAngle"></param>
    /// <param name="tiltAngle"></param>
    /// <returns></returns>
    private string[] CommandsForLeftRightAndTilt(int panAngle, int tiltAngle)
    {
        // скорость поворота вычисляется по углу, на который хотим повернуть:
        // S = (5 * |X| + 5) / 99, где X - на сколько градусов хотим повернуть

        int panSpeed = 0;
        int tiltSpeed = 0;
        // Speed uses integer division: |X| up to 18 gives 0, 19 gives 100/99 = 1, 40 gives 205/99
        // = 2.
        if (panAngle != 0)
            panSpeed = (5 * (Math.Abs(panAngle)) + 5) / 99;
        if (tiltAngle != 0)
            tiltSpeed = (5 * (Math.Abs(tiltAngle)) + 5) / 99;

        // The number of moving axes sets the array length: two URLs, one URL, or null when both
        // angles are zero.
        int nonZeroValuesCounter = 0; //кол-во осей по которым есть движение
        if (panAngle != 0)
            nonZeroValuesCounter++;

        if (tiltAngle != 0)
            nonZeroValuesCounter++;

        //формируем url запроса ка-му в зависимости от того какие взяты углы
        string[] urls = null;
        // The pan URL always takes index 0 and the tilt URL index 1, which is the order StepMove
        // sends them.
        if (nonZeroValuesCounter == 2)
        {
            urls = new string[nonZeroValuesCounter];
            if (panAngle > 0 && tiltAngle > 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Right", BaseUrl, panSpeed);
                urls[1] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Up", BaseUrl, tiltSpeed);
            }
            else if (panAngle > 0 && tiltAngle < 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Right", BaseUrl, panSpeed);
                urls[1] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Down", BaseUrl, tiltSpeed);
            }
            else if (panAngle < 0 && tiltAngle > 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Left", BaseUrl, panSpeed);
                urls[1] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Up", BaseUrl, tiltSpeed);            
            }
            else if (panAngle < 0 && tiltAngle < 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Left", BaseUrl, panSpeed);
                urls[1] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Down", BaseUrl, tiltSpeed);
            }
        }

        if (nonZeroValuesCounter == 1)
        {
            urls = new string[nonZeroValuesCounter];
            if (panAngle > 0 && tiltAngle == 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Right", BaseUrl, panSpeed);
            }
            else if (panAngle < 0 && tiltAngle == 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Left", BaseUrl, panSpeed);           
            }
            else if (panAngle == 0 && tiltAngle > 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Up", BaseUrl, tiltSpeed);
                
            }

            else if (panAngle == 0 && tiltAngle < 0)
            {
                urls[0] = string.Format("{0}SetPTZ.cgi?PTZSpeed={1}&Dir=Down", BaseUrl, tiltSpeed);             
            }
        }
        return urls;
    }
}

/// <summary>
/// Switches camera relay outputs through SetGPIO.cgi, addressing them as OutNSTA parameters.
/// </summary>
public class GpioOutputController : DigitalOutputsControllerBase
{
    public GpioOutputController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams){ }

    /// <summary>
    /// Relay 0 becomes output 1, the only output this class writes.
    /// </summary>
    private int MapRelayNumberToOutputNumber(int relayNumber)
    {
        return relayNumber + 1;
    }

    public override void Reinitialization()
    { 
        // Reinitialization forces output 1 to state 0 before reporting that impulse mode is not
        // supported.
        HttpDeviceHelper.GetTextWithOptions(Credential, 
            string.Format("http://{0}/SetGPIO.cgi?Out{1}STA={2}", 
            Address, 1,0));
        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int number, int state)
    {
        // Only relay number 0 reaches the camera; any other number returns without a request, and
        // state is written into OutNSTA as given.
        if (number == 0)
        {
            HttpDeviceHelper.GetTextWithOptions(Credential,
                string.Format("http://{0}/SetGPIO.cgi?Out{1}STA={2}",
                Address, MapRelayNumberToOutputNumber(number), state));
        }
    }
}

/// <summary>
/// Polls GetGPIO.cgi once a second and raises OnInputSignalLevelChanged for each input whose level
/// differs from the last one seen.
/// </summary>
public class GpioInputMonitor : CameraStreamBase
{
    /// <summary>
    /// Maps the one-character input key taken after "Input" to the last character of its line, as
    /// last reported.
    /// </summary>
    protected Dictionary<string, string> CurrentStates;
    /// <summary>
    /// Holds the entries of a single poll; it is emptied after every comparison so the next poll's
    /// Add calls start clean.
    /// </summary>
    protected Dictionary<string, string> PendingStates;

    protected bool IsMonitoring;

    public GpioInputMonitor(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Host and port are split from the configured address; a missing port defaults to "80",
        // and a non-numeric port makes int.Parse throw here.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        auxiliaryText = "/GetGPIO.cgi";
        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        CurrentStates = new Dictionary<string, string>();
        PendingStates = new Dictionary<string, string>();
    }

    /// <summary>
    /// Monitoring starts only if the first read found at least one Input/Trig line. That read also
    /// fills CurrentStates, which PlaybackLoop compares against.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        // GetInitialState returns bool.ToString() text that bool.Parse reads back, so an override
        // must return text bool.Parse accepts.
        return IsMonitoring = bool.Parse(GetInitialState());
    }

    protected override void ClearSources()
    {
        // Resetting here lets the next OpenStream refill CurrentStates with Add without hitting
        // existing keys.
        IsMonitoring = false;
        CurrentStates.Clear();
        PendingStates.Clear();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Stops when IsMonitoring is cleared or the token is cancelled; the check happens once per
        // pass, after the one-second sleep.
        while (IsMonitoring && !token.IsCancellationRequested)
        {
            string respTxt = HttpDeviceHelper.GetTextWithOptions(credentials, auxiliaryLabel);
            // Each "<br>" becomes a separator so Split yields one entry per line of the page, with
            // empty entries dropped.
            respTxt = respTxt.Replace("<br>", "%");
            string[] sensorPoss = respTxt.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < sensorPoss.Length; i++)
            {
                // For an entry that begins "Input2" and ends in "1", the key is "2" and the value
                // "1".
                if (sensorPoss[i].Contains("Input") && sensorPoss[i].Contains("Trig"))
                {
                    // Keys come from the same page format as in GetSensorStatus.
                    PendingStates.Add(sensorPoss[i].Substring("Input".Length, 1), sensorPoss[i].Substring(sensorPoss[i].Length - 1, 1));
                }
            }

            // Because CurrentStates was filled by OpenStream, the first poll raises events only
            // for inputs that changed since then or were not seen then.
            foreach (var key in PendingStates.Keys)
            {
                if (!CurrentStates.ContainsKey(key) || PendingStates[key] != CurrentStates[key])
                {
                    CurrentStates[key] = PendingStates[key];
                    OnInputSignalLevelChanged(MapInputNumberToSensorNumber(key),
                        MapInputValueToSensorValue(CurrentStates[key]));
                }
            }
            PendingStates.Clear();
            ThreadHelper.SleepSafely(1000);
        }
    }

    /// <summary>
    /// Reads the input page once into CurrentStates and returns true only when at least one
    /// Input/Trig line was found.
    /// </summary>
    private bool GetSensorStatus()
    {
        string respTxt = HttpDeviceHelper.GetTextWithOptions(credentials, auxiliaryLabel);
        respTxt = respTxt.Replace("<br>", "%");
        string[] sensorPoss = respTxt.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < sensorPoss.Length; i++)
        {
            if (sensorPoss[i].Contains("Input") && sensorPoss[i].Contains("Trig"))
            {
                // Add is used here, so this read relies on CurrentStates being empty beforehand;
                // ClearSources clears it.
                CurrentStates.Add(sensorPoss[i].Substring("Input".Length, 1), sensorPoss[i].Substring(sensorPoss[i].Length - 1, 1));
            }
        }

        if (CurrentStates.Count <= 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns "True" or "False" as text, which OpenStream parses back into IsMonitoring.
    /// </summary>
    protected virtual string GetInitialState()
    {
        return GetSensorStatus().ToString();
    }

    protected virtual string GetCurrentState()
    {
        return GetSensorStatus().ToString();
    }

    /// <summary>
    /// Key "1" maps to sensor 0; a non-numeric key makes TryParse set res to 0, so the result is
    /// -1.
    /// </summary>
    private int MapInputNumberToSensorNumber(string inputNumber)
    {
        int res = 1;
        int.TryParse(inputNumber, out res);
        return res = res - 1;
    }

    private int MapInputValueToSensorValue(string inputValue)
    { 
    // Есть триггер: 0 - движение, 1 - все остальное (нет движения):
        if (inputValue == "0")
            return 0;
        else return 1;
    }
}

/// <summary>
/// Stores a rectangle by its four edges and derives width and height from them.
/// </summary>
public class MotionCellRegion
{
    public readonly double Left;
    public readonly double Top;
    public readonly double Right;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    public MotionCellRegion(double inputX, double inputY, double inputRight, double inputBottom)
    {
        Left = inputX;
        Top = inputY;
        Right = inputRight;
        Bottom = inputBottom;

        // Size is fixed at construction and not checked for sign. Example: edges (0.25, 0.5, 0.75,
        // 1.0) give width 0.5 and height 0.5.
        this.Width = Right - Left;
        this.Height = Bottom - Top;
    }

    /// <summary>
    /// Camera cell coordinates are divided by these static values, so 320 horizontally and 240
    /// vertically both become 1.0.
    /// </summary>
    public static double ReferenceWidth = 320.0; //разрешение монитора, для приведения rect к [0..1]
    public static double ReferenceHeight = 240.0;
}

/// <summary>
/// Turns motion flags from stream headers into rectangles for the configured detection cells and
/// calls a start callback or a stop callback.
/// </summary>
public class MotionDetectionController       
{
    /// <summary>
    /// Lets the stop callback fire only once, on the change from motion to no motion.
    /// </summary>
    private bool motionState; // для понимания текущее ли состоние движения и, если да, то вызывается событие
    /// <summary>
    /// Starts at 0 and is passed by ref to IntervalTimer, which decides when the periodic cell
    /// refresh runs.
    /// </summary>
    private int? _lastCheckForMotionTimePosition;
    /// <summary>
    /// Keys are cell numbers 1 to 3, matching the md1 to md3 camera settings and flag bits 0 to 2;
    /// values are in the 0..1 range.
    /// </summary>
    private Dictionary<int, MotionCellRegion> _motionCells;
    /// <summary>
    /// Set by UpdateCellsCoords; EnableMotionDetection reads it right after its own refresh.
    /// </summary>
    private bool _readFailed;
    private System.Net.NetworkCredential Credentials2;
    private string host;
    private int port;
    private Action<System.Windows.Rect[]> _actionForStartDetecting;
    private Action _actionForStopDetecting;

    /// <summary>
    /// Converts a camera pixel coordinate to a fraction, e.g. 160 / 320 = 0.5.
    /// </summary>
    private double Map0XCoordsToPercentInterval(double value)
    {
        return value / MotionCellRegion.ReferenceWidth;
    }

    private double Map0YCoordsToPercentInterval(double value)
    {
        return value / MotionCellRegion.ReferenceHeight;
    }

    public MotionDetectionController(System.Net.NetworkCredential credential, string address, int port,
        Action<System.Windows.Rect[]> actionForStartDetecting, Action actionIsStopDetecting)
    {
        Credentials2 = credential;
        host = address;
        this.port = port;
        _lastCheckForMotionTimePosition = new int?(0);
        motionState = false;
        _motionCells = new Dictionary<int, MotionCellRegion>();
            
        _actionForStartDetecting = actionForStartDetecting;
        _actionForStopDetecting = actionIsStopDetecting;
    }

    /*обработка события о наличии движения*/
    public void ReportMotion(ShortHeader header)
    {
        List<Rect> activeCells = new List<Rect>();

        lock (_motionCells) 
        {
            // Bit 0 marks cell 1, bit 1 cell 2, bit 2 cell 3; Flags 5 (binary 101) marks cells 1
            // and 3.
            int[] activeCellNumbers = new[] {
                header.Flags & 1,
                (header.Flags & 2) >> 1,
                (header.Flags & 4) >> 2
            };

            for (int i = 0; i < activeCellNumbers.Length; i++)
            {
                // A set bit for a cell the camera has not enabled is ignored.
                if (_motionCells.ContainsKey(i + 1) && activeCellNumbers[i] != 0)
                {
                    activeCells.Add(
                        new System.Windows.Rect(_motionCells[i + 1].Left, _motionCells[i + 1].Top,
                        _motionCells[i + 1].Width, _motionCells[i + 1].Height));
                }
            }
        }
        
        // The start callback runs on every report with active cells, outside the lock, so
        // callbacks never hold the cell dictionary.
        if (activeCells.Count > 0)
        {
            motionState = true; // движение обнаружено
            System.Windows.Rect[] rects = new System.Windows.Rect[activeCells.Count];
            activeCells.CopyTo(rects);
            _actionForStartDetecting(rects);
        }
        else if (motionState)
        {
            motionState = false; // движение не обнаружено
            _actionForStopDetecting();
        }

        /* Отправляем каждую минуту запрос, чтобы не падал http-таймаут */
        if (IntervalTimer.HasTimedOut(ref _lastCheckForMotionTimePosition, 60*1000, false))
            ThreadPool.QueueUserWorkItem(UpdateCellsCoords);
    }
 
    /// <summary>
    /// Reads the current cells first; if the camera has none enabled, it sends a default setup with
    /// cell 1 covering the whole frame and cells 2 and 3 off, then records cell 1 locally without
    /// rereading. Returns false after a failed read or any exception.
    /// </summary>
    public bool EnableMotionDetection()
    {
        try
        {
            UpdateCellsCoords(null); // проинициализируем _motionCells
            // A failed read leaves the camera's cells as they are instead of replacing them.
            if (_readFailed)
                return false;
            if (_motionCells.Count == 0)
            {
                /*Для дефолтного состояния необходимо: 1-ю (центральную) ячейку включить
                 * в максимально большом размере и отключить 2-ю 3-ю*/
                string commandUrl = string.Format("http://{0}:{1}{2}",
                     host, port, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1");

                HttpDeviceHelper.GetTextWithOptions(Credentials2, commandUrl);

                lock (_motionCells)
                {
                    // Mirrors the values just sent: lrr 320 and lrc 240 divide to 1.0 under the
                    // same mapping UpdateCellsCoords uses, and ulr, ulc 0 give 0, so the cell is
                    // (0, 0, 1, 1).
                    _motionCells.Add(1, new MotionCellRegion(0, 0, Map0XCoordsToPercentInterval(MotionCellRegion.ReferenceWidth),
                        Map0YCoordsToPercentInterval(MotionCellRegion.ReferenceHeight)));
                }
            }
             return true;
        }
        catch (Exception ex)
        {
            // The log entry carries the SetMotionDetect URL whichever step threw, since
            // UpdateCellsCoords handles its own exceptions.
            ErrorLogger.LogError(ex, string.Format("http://{0}:{1}{2}",
                host, port, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1"));
            return false;
        }
    }

    /*состояние ячеек детектирования движения хранится в словаре. Значения меняются путем опроса
     * камеры и выяснения реального состояния*/
    private void UpdateCellsCoords(object optionalState)
    {
        try
        {
            // Дефолтное состояние - одна ячейка по размеру экрана камеры
            // Можно изменять размер ячеек детектирования и включать/выключать
            string resString = HttpDeviceHelper.GetTextWithOptions(Credentials2,
                string.Format("http://{0}:{1}{2}",
                 host, port, "/GetMotionDetect.cgi"));

            // The piece after the last separator is skipped by the loop bound; an empty response
            // leaves no pairs, so the md1_ena lookup below throws and the read counts as failed.
            resString = resString.Replace("<br>", "\n");
            string[] lines = resString.Split('\n');
            var result1Lines = new Dictionary<string, string>(lines.Length - 1);
            for (int i = 0; i < lines.Length - 1; i++)
            {
                // A line without '=' or a repeated key throws, which the catch records as a failed
                // read.
                var pair = lines[i].Split('=');
                result1Lines.Add(pair[0], pair[1]);
            }

            lock (_motionCells)
            {
                // Clearing and refilling under the lock keeps ReportMotion from seeing the
                // dictionary between the two steps.
                _motionCells.Clear();
                for (int i = 1; i < 4; i++)
                {
                    if (result1Lines["md" + i + "_ena"] == "1")
                    {
                        // ulr and lrr map to left and right, ulc and lrc to top and bottom.
                        // Example: md2 with ulr 80, ulc 60, lrr 240, lrc 180 becomes (0.25, 0.25,
                        // 0.75, 0.75).
                        _motionCells.Add(i, new MotionCellRegion(Map0XCoordsToPercentInterval(
                            double.Parse(result1Lines["md" + i + "_ulr"])),
                            Map0YCoordsToPercentInterval(double.Parse(result1Lines["md" + i + "_ulc"])),
                            Map0XCoordsToPercentInterval(double.Parse(result1Lines["md" + i + "_lrr"])),
                            Map0YCoordsToPercentInterval(double.Parse(result1Lines["md" + i + "_lrc"]))));
                    }
                }
            }
            // Cleared only after the whole parse and refill succeed.
            _readFailed = false;
        }
        catch (Exception ex)
        {
            _readFailed = true;
            ErrorLogger.LogError(ex, string.Format("http://{0}:{1}{2}",
               host, port, "/GetMotionDetect.cgi"));
        }
    }
}

/// <summary>
/// Pairs a callback for ByteDataChunk values with a one-byte Channel value; the constructor stores
/// both as given.
/// </summary>
public class ChunkSubscription2
{
    public Action<Basic.Data.ByteDataChunk> Callback;
    public byte Channel;

    public ChunkSubscription2(Action<Basic.Data.ByteDataChunk> actionStart, byte detectedValue)
    {
        Callback = actionStart;
        Channel = detectedValue;
    }
}
