/*
 * Polls a device's event-status page over HTTP every 200 ms and turns its rise_alarm value into
 * level changes on input 0. OpenStream clears the latched state and enables polling, and
 * ClearSources disables it, so PlaybackLoop ends after its current pass. alarmRaised makes only
 * transitions get reported.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Basic.Utils.Network;

public class AlarmFrameProvider : CameraStreamBase
{
    /// <summary>
    ///     Тайм-аут в миллисекундах повторения циклов алгоритма
    /// </summary>
    private const int PollIntervalMs = 200;

    /// <summary>
    ///     Признак активности алгоритма
    /// </summary>
    private volatile bool isActive;

    private bool alarmRaised;

    // The status page's full URL, made once from the address (FrameProviderBase's ContentBase, which CameraStreamBase lacks).
    private readonly string ContentBase;

    /// <summary>
    ///     Конструктор
    /// </summary>
    public AlarmFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters
        conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address,
            AddressPart.IpAddress, conParams.Address);
        // Int32.Parse throws if the port part is not a number.
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(
            conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/cgi-bin/action.fcgi?api=get_setup.event.status";
        ContentBase = String.Format("http://{0}:{1}{2}", ipAddress,
            port, auxiliaryText);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        alarmRaised = false;
        // The assignment yields true, so opening always reports success.
        return isActive = true;
    }

    protected override void ClearSources()
    {
        isActive = false;
    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        var nextGenerationTimer = new FramePacer2(PollIntervalMs);

        // Цикл обработки событий формирования вызова постановщика потоков сообщений для обработки
        while (isActive && !b.IsCancellationRequested)
        {
            var str =
                HttpDeviceHelper.GetLines(credentials,
                    ContentBase);
            // The value is read from the fourth response line, so the response needs at least four
            // lines.
            var valStr = ResponseParser.GetFieldValue(str[3], "rise_alarm",
                new[] { '=' }, new[] { ' ' });
            HandleAlarmValue(valStr);

            nextGenerationTimer.WaitIfNeeded();
        }
    }

    private void HandleAlarmValue(string b)
    {
        // The value must be non-empty. Example: "1", "1", "0" raises level 1 once and then level 0
        // once; any other first character changes nothing.
        if (b[0] == '1')
        {
            if (!alarmRaised)
            {
                OnInputSignalLevelChanged(0, 1);
                alarmRaised = true;
            }
        }
        else
        {
            if (b[0] == '0')
            if (alarmRaised)
            {
                OnInputSignalLevelChanged(0, 0);
                alarmRaised = false;
            }
        }
    }
}
