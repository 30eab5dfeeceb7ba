/*
 * Controls an EPN3600 pan-tilt-zoom camera by sending fixed-layout byte packets through an HTTP
 * POST. The five packet arrays are held as fields. Move, move-to, optics and preset calls first
 * rewrite that packet's variable bytes: a direction or command byte, speed, position or preset
 * bytes, and a checksum byte built from a base constant plus those bytes. They then pass the array
 * to SendCommand, which hex-encodes it into an XML form field. Stop sends its fixed packet as is.
 * Because the arrays are reused, a packet keeps whatever bytes the last call set until they are
 * overwritten.
 */
using System;
using System.Drawing;
using System.Linq;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz;

public class EverFocus_EPN3600_PtzController : PtzDeviceBase, IPtzController
{
    // Byte constants
    private const int ByteMax = 255;
    private const int DirectionByteIndex = 1;
    private const int PanSpeedByteIndex = 4;
    private const int TiltSpeedByteIndex = 6;
    private const int MoveToPanByteIndex = 4;
    private const int MoveToTiltByteIndex = 6;
    private const int ChecksumByteIndex = 7;
    private const int OpticsChecksumByteIndex = 6;
    private const int PresetChecksumByteIndex = 6;
    private const int PresetNumberByteIndex = 4;
    private const int PresetChecksumOffset = 16;

    private const byte MoveChecksumBase = 28;
    private const byte OpticsCommandBase = 11;
    private const byte OpticsChecksumBase = 69;

    // Packets
    private readonly byte[] _moveCommand = { 0xfc, 0x00, 0x20, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private readonly byte[] _opticsCommand = { 0xfa, 0x00, 0x20, 0x00, 0xa0, 0x00, 0x00 };
    private readonly byte[] _stopCommand = { 0xfa, 0x01, 0x20, 0x00, 0x00, 0x00, 27 };
    private readonly byte[] _gotoPresetCommand = { 0xfa, 0x76, 0x20, 0x00, 0x00, 0x00, 16 };
    private readonly byte[] _moveToCommand = { 0xfc, 23, 32, 0, 0, 0, 0, 0 };

    public EverFocus_EPN3600_PtzController(string host, string path, string login, Guid guid) : base(host, path, login, guid)
    {
        // Casting 255 turns on all eight low bits of the PanTiltDirection value.
        MotionProperties.SupportedContiniousMoveDirections = (PanTiltDirection)ByteMax;
        MotionProperties.ZoomSupports = true;
        MotionProperties.ContiniousZoomSupports = true;
        MotionProperties.ManualFocusSupports = true;
        MotionProperties.ContiniousFocusSupports = true;
        MotionProperties.MoveToSupports = true;

        // Offers 20 preset names, while SetPresetPosition itself accepts numbers 0 to 254.
        InitializePresets(20);
    }

    private void SendCommand(byte[] data)
    {
        // Renders each byte as 0xNN followed by a colon, so {0xFA, 0x01} becomes "0xFA:0x01:"
        // before the trailing colon is trimmed.
        string text = data.Aggregate(string.Empty, (current, p) => current + string.Format("0x{0:X2}:", p));

        text = text.TrimEnd(':');

        // The colon-separated hex string goes inside the TEXT element of a form field. That field
        // is posted as UTF-8 to /cgi-bin/cgiStream on the device host and port, and the reply is
        // discarded.
        string payload = string.Format("video=2&xml=<CMD>00080101<TEXT>{0}</TEXT></CMD>", text);
        string url = string.Format("http://{0}:{1}{2}", GetNetworkHost(), GetNetworkPort(), "/cgi-bin/cgiStream");

        HttpRequestExecutor.ExecutePOST(GetCredentials(), url, payload, System.Text.Encoding.UTF8, false);
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void SetPresetPosition(int preset)
    {
        // The packet carries preset + 1 and a checksum of preset + 16 + 1, so preset 0 sends 1 and
        // 17. The cast keeps only the low eight bits, so 254 gives checksum 271, which is sent as
        // 15.
        if (preset >= 0 && preset < ByteMax)
        {
            _gotoPresetCommand[4] = (byte)(preset + 1);
            _gotoPresetCommand[6] = (byte)((preset + PresetChecksumOffset) + 1);
            SendCommand(_gotoPresetCommand);
        }
        else
        {
            // Out-of-range numbers only log an error, and nothing is sent.
            ErrorLogger.WriteError("Не верный номер пресета {CACCF0A7-ECC2-4C9D-92C0-8D20E4172FC3}");
        }
    }

    public override void Stop()
    {
        SendCommand(_stopCommand);
    }

    /// <summary>
    /// Speeds and reverse bits are written into the shared move packet just before it is sent, so
    /// each call rebuilds it from its own arguments.
    /// </summary>
    public override void ContiniousMove(int currentPan, int currentTilt)
    {
        SetMoveSpeeds(currentPan, currentTilt);
        SendCommand(_moveCommand);
    }

    public override void ContiniousZoomIn(int currentZoom)
    {
        SetOpticsAction(PtzAction.ZoomIn); // Действие на выдвижение
        SendCommand(_opticsCommand);
    }

    public override void ContiniousZoomOut(int currentZoom)
    {
        SetOpticsAction(PtzAction.ZoomOut); // Действие на задвижение
        SendCommand(_opticsCommand);
    }

    public override void MoveTo(Point argumentsCoordinate, Size picSize)
    {
        // Splits the picture into four quadrants around its centre. Each offset from the centre
        // becomes a percentage of the full width or height, from 0 to 50, and the quadrant picks
        // the direction byte.
        int halfWidth = picSize.Width / 2;
        int halfHeight = picSize.Height / 2;

        // The four quadrant tests below are mutually exclusive and together cover every point, so
        // exactly one of them sets these values.
        byte panBytesCount = 0;
        byte tiltBytesCount = 0;

        byte direction = 0;

        // Left Up
        if (argumentsCoordinate.X < halfWidth && argumentsCoordinate.Y < halfHeight)
        {
            // Example on a 640x480 picture at (100, 100): pan = 50 - 10000/640 = 35, tilt = 50 -
            // 10000/480 = 30, direction 0x16, checksum 28 + 22 + 35 + 30 = 115.
            panBytesCount = (byte)(50 - ((argumentsCoordinate.X * 100) / picSize.Width));
            tiltBytesCount = (byte)(50 - ((argumentsCoordinate.Y * 100) / picSize.Height));
            direction = 0x16;
        }

        // Right Up
        if (argumentsCoordinate.X >= halfWidth && argumentsCoordinate.Y < halfHeight)
        {
            // On the right half the offset is measured from the centre, so X = 480 on width 640
            // gives (160 * 100) / 640 = 25.
            panBytesCount = (byte)(((argumentsCoordinate.X - halfWidth) * 100) / picSize.Width);
            tiltBytesCount = (byte)(50 - ((argumentsCoordinate.Y * 100) / picSize.Height));
            direction = 0x17;
        }

        // Left Down
        if (argumentsCoordinate.X < halfWidth && argumentsCoordinate.Y >= halfHeight)
        {
            tiltBytesCount = (byte)(((argumentsCoordinate.Y - halfHeight) * 100) / picSize.Height);
            panBytesCount = (byte)(50 - ((argumentsCoordinate.X * 100) / picSize.Width));
            direction = 0x14;
        }

        // Right Down
        if (argumentsCoordinate.X >= halfWidth && argumentsCoordinate.Y >= halfHeight)
        {
            panBytesCount = (byte)(((argumentsCoordinate.X - halfWidth) * 100) / picSize.Width);
            tiltBytesCount = (byte)(((argumentsCoordinate.Y - halfHeight) * 100) / picSize.Height);
            direction = 0x15;
        }

        _moveToCommand[4] = panBytesCount;
        _moveToCommand[6] = tiltBytesCount;
        _moveToCommand[1] = direction;
        // The checksum is the base plus the three variable bytes, cut to its low eight bits by the
        // cast.
        _moveToCommand[7] = (byte)(MoveChecksumBase + direction + panBytesCount + tiltBytesCount);

        SendCommand(_moveToCommand);
    }

    public override void ContiniousFocusFar(int currentFocus)
    {
        SetOpticsAction(PtzAction.FocusFar); // Действие на увеличения расстояния фокусировки
        SendCommand(_opticsCommand);
    }

    public override void ContiniousFocusNear(int currentFocus)
    {
        SetOpticsAction(PtzAction.FocusNear); // Действие на уменьшение расстояния фокусировки
        SendCommand(_opticsCommand);
    }

    /// <summary>
    /// Maps the size of a speed to one of four device speed codes in bands of 25. Zero and anything
    /// above 100 give 0, meaning no motion on that axis. For example, -60 has size 60 and gives
    /// Standard = 31.
    /// </summary>
    private byte GetMoveSpeed(int value)
    {
        int absValue = Math.Abs(value);

        // По умолчанию скорость 0 (нет движения по данной оси)
        EPN3600_MoveSpeed speed = EPN3600_MoveSpeed.None;

        // Ставим мимнимальную скорость
        if (absValue > 0 && absValue <= 25)
        {
            speed = EPN3600_MoveSpeed.Minimum;
        }

        // Ставим низкую скорость
        else if (absValue > 25 && absValue <= 50)
        {
            speed = EPN3600_MoveSpeed.Low;
        }

        // Ставим средннюю скорость
        else if (absValue > 50 && absValue <= 75)
        {
            speed = EPN3600_MoveSpeed.Standard;
        }

        // Высокая скорость движения
        else if (absValue > 75 && absValue <= 100)
        {
            speed = EPN3600_MoveSpeed.High;
        }

        return (byte)speed;
    }

    /// <summary>
    /// Bit 0 marks a negative pan and bit 1 a negative tilt, so pan -10 with tilt -5 gives 3.
    /// </summary>
    private byte GetReverseDirection(int pan, int tilt)
    {
        // По умолчанию не реверсируем ось
        byte reverse = (byte)EPN3600_ReverseDirection.NoReverse;

        // Если pan имеет отрицательное значение, то реверсим ось
        if (pan < 0)
        {
            reverse += 1; // Устанавливаем бит 0 (x, LSB)
        }

        // Если tilt имеет отрицательное значение, то реверсируем ось
        if (tilt < 0)
        {
            reverse += 2; // Устанавливаем бит 1 (y)
        }

        return reverse;
    }

    /// <summary>
    /// Метод для выставления скоростей Движения по оси X и Y
    /// </summary>
    private void SetMoveSpeeds(int pan, int tilt)
    {
        // Example: pan 60, tilt -20 gives speeds 31 and 16, reverse byte 2, and checksum 28 + 31 +
        // 16 + 2 = 77.
        byte speedByte1 = GetMoveSpeed(pan);
        byte speedByte2 = GetMoveSpeed(tilt);

        byte reverseByte = GetReverseDirection(pan, tilt);

        int checksum = MoveChecksumBase + speedByte1 + speedByte2 + reverseByte;

        _moveCommand[1] = reverseByte;
        _moveCommand[4] = speedByte1;
        _moveCommand[6] = speedByte2;
        _moveCommand[7] = (byte)checksum;
    }

    /// <summary>
    /// Any action other than the four handled below keeps the ZoomTele default.
    /// </summary>
    private void SetOpticsAction(PtzAction action)
    {
        EPN3600_ZoomActionAction direction = EPN3600_ZoomActionAction.ZoomTele;

        switch (action)
        {
            // Растягивание объектива
            case PtzAction.ZoomIn:
                {
                    direction = EPN3600_ZoomActionAction.ZoomTele;
                    break;
                }

            // Стягивание объектива
            case PtzAction.ZoomOut:
                {
                    direction = EPN3600_ZoomActionAction.ZoomWide;
                    break;
                }

            // Действие на приближение фокусировки
            case PtzAction.FocusNear:
                {
                    direction = EPN3600_ZoomActionAction.FocusNear;
                    break;
                }

            // Действие на удаления фокусировки
            case PtzAction.FocusFar:
                {
                    direction = EPN3600_ZoomActionAction.FocusFar;
                    break;
                }
        }

        // The command byte and the checksum both move with the action code, so FocusNear (3) gives
        // 14 and 72.
        _opticsCommand[1] = (byte)(OpticsCommandBase + (int)direction);
        _opticsCommand[6] = (byte)(OpticsChecksumBase + (int)direction);
    }

    /// <summary>
    /// Codes written into the pan and tilt speed bytes of the move packet.
    /// </summary>
    private enum EPN3600_MoveSpeed
    {
        None = 0,
        Minimum = 16,
        Low = 20,
        Standard = 31,
        High = 63,
    }

    private enum EPN3600_ReverseDirection
    {
        NoReverse = 0,
        Left = 1,
        Down = 2,
    }

    private enum EPN3600_ZoomActionAction
    {
        ZoomTele = 0,
        ZoomWide = 1,
        FocusFar = 2,
        FocusNear = 3,
    }
}
