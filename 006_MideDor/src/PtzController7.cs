/*
 * Controls pan, tilt, zoom, focus and presets by sending short, fixed byte commands, each over its
 * own TCP connection. Reinitialization derives the command address and port from Host and sets the
 * zoom and focus capability flags. SendCommand relies on those fields, so Reinitialization must
 * run before any command is sent. Each command method chooses between two byte templates by
 * whether its numeric argument has one or two ASCII digits. Speeds given in percent are scaled by
 * 62/100, with a minimum of 1.
 */
using System;
using System.Linq;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using Basic.Utils.Cgi;
using Basic.Utils.Network;
using System.Globalization;

/// <summary>
/// Специализированный интерфейс управления PTZ-камерой.
/// </summary>
public class PtzController7 : PtzControllerBase
{
    /// <summary>
    /// Set only by Reinitialization and read by SendCommand for every connection.
    /// </summary>
    private string cameraAddress;
    private int cameraPort;

    public PtzController7(String address, String login, String password) : base(address, login, password)
    {
    }
    public PtzController7(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {
    }
    /// <summary>
    /// Определяет адрес и порт камеры для отправки команд.
    /// </summary>
    public override void Reinitialization()
    {
        cameraAddress = AddressParser.GetAddressPart(Host, AddressPart.IpAddress, Host);
        cameraPort = int.Parse(AddressParser.GetAddressPart(Host, AddressPart.Port, "80"));
        // Any port other than 80 is raised by 2000, while 80 itself maps to 554. Example: port
        // 8080 gives 10080, and an address with no port gives 554.
        if (cameraPort != 80) cameraPort += 2000; else cameraPort = 554;
        //камера умеет зуммирование и фокусировку в отдельных крайних точках
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.ContiniousFocusSupports = true;
    }
    /// <summary>
    /// Возвращает названия доступных пресетов.
    /// </summary>
    /// <returns></returns>
    public override string[] GetPresetsNames()
    {
        // Always twenty names, "1" to "20", which match the one-based numbers that
        // SetPresetPosition sends for indexes 0 to 19.
        string[] names = new string[20];
        for (int i = 0; i < names.Length; i++) names[i] = (i + 1).ToString(CultureInfo.InvariantCulture);
        return names;
    }
    /// <summary>
    /// Вызывает сохраненный пресет с данным номером.
    /// </summary>
    /// <param name="i"></param>
    public override void SetPresetPosition(int i)
    {
        // Turns the zero-based index into the one-based number sent to the camera. Example: index
        // 9 becomes 10, whose two ASCII digits use the longer template, while index 0 becomes 1
        // and uses the shorter one. Numbers above 99 would need three digits and are rejected.
        i++;
        if (i > 99) throw new IndexOutOfRangeException("Пресеты > 99 не реализованы");
        byte[] arg = Encoding.ASCII.GetBytes(Math.Abs(i).ToString(CultureInfo.InvariantCulture));
        byte[] data;
        if (arg.Length == 2) data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x35, 0x40, arg[0], arg[1], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
        else data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x35, 0x40, arg[0], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
        SendCommand(data);
    }
    /// <summary>
    /// Останавливает передвижение камеры.
    /// </summary>
    public override void Stop()
    {
        // A fixed command that takes no argument.
        byte[] data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x30, 0x40, 0x30, 0x0a, 0x45, 0x4e, 0x44, 0x0a };
        SendCommand(data);
    }
    /// <summary>
    /// Обрабатывает команду поворота камеры.
    /// </summary>
    /// <param name="stepX"></param>
    /// <param name="stepY"></param>
    protected override void MoveContinuous(int stepX, int stepY)
    {
        // When no movement is requested, no command is sent.
        if (stepX == 0 && stepY == 0) return;
        // The larger step magnitude is scaled down. Example: a step of 100 gives 62, 50 gives 31,
        // and 1 gives 0, which the next line raises to 1.
        int speed = Math.Max(Math.Abs(stepX), Math.Abs(stepY)) * 62 / 100;
        if (speed == 0) speed = 1;
        int direction = 0;
        // The zero-zero case has already returned, so exactly one of the eight cases matches.
        // Purely horizontal and purely vertical steps are tested before the diagonal ones.
        if (stepX > 0 && stepY == 0) direction = 52; //right
        else if (stepX < 0 && stepY == 0) direction = 51; //left
        else if (stepY > 0 && stepX == 0) direction = 49; //up
        else if (stepY < 0 && stepX == 0) direction = 50; //down
        else if (stepX > 0 && stepY > 0) direction = 55; //right/up
        else if (stepX < 0 && stepY > 0) direction = 53; //left/up
        else if (stepY < 0 && stepX < 0) direction = 54; //left/down
        else if (stepY < 0 && stepX > 0) direction = 56; //right/down
        byte[] data;
        byte[] arg = Encoding.ASCII.GetBytes(Math.Abs(speed).ToString(CultureInfo.InvariantCulture));
        if (arg.Length == 2) data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x30, 0x40, arg[0], arg[1], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
        else data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x30, 0x40, arg[0], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
        // The direction code overwrites byte 20 of whichever template was chosen, so both
        // templates must keep that slot at the same index.
        data[20] = (byte) direction;
        SendCommand(data);
    }
    /// <summary>
    /// Обрабатывает команду увеличения.
    /// </summary>
    /// <param name="speedPercent"></param>
    protected override void ZoomInContinuous(int speedPercent)
    {
        // Scaling happens before the zero test, and only a request of exactly 0 sends nothing.
        // Example: 1 percent gives 0, raised to 1; 100 gives 62; -50 gives -31, which Math.Abs
        // sends as 31.
        int speed = speedPercent * 62 / 100;
        if (speedPercent != 0)
        {
            if (speed == 0) speed = 1;
            byte[] data;
            byte[] arg = Encoding.ASCII.GetBytes(Math.Abs(speed).ToString(CultureInfo.InvariantCulture));
            if (arg.Length == 2) data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x39, 0x40, arg[0], arg[1], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            else data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x39, 0x40, arg[0], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            SendCommand(data);
        }
    }
    /// <summary>
    /// Обрабатывает команду уменьшения.
    /// </summary>
    /// <param name="speedPercent"></param>
    protected override void ZoomOutContinuous(int speedPercent)
    {
        // Same scaling and zero rule as ZoomInContinuous; only the command template differs.
        int speed = speedPercent * 62 / 100;
        if (speedPercent != 0)
        {
            if (speed == 0) speed = 1;
            byte[] data;
            byte[] arg = Encoding.ASCII.GetBytes(Math.Abs(speed).ToString(CultureInfo.InvariantCulture));
            if (arg.Length == 2) data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x30, 0x40, arg[0], arg[1], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            else data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x30, 0x40, arg[0], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            SendCommand(data);
        }
    }
    /// <summary>
    /// Обрабатывает команду ближней фокусировки
    /// </summary>
    /// <param name="speedPercent"></param>
    protected override void FocusNearContinuous(int speedPercent)
    {
        // Same scaling and zero rule as the zoom methods, with the near-focus template.
        int speed = speedPercent * 62 / 100;
        if (speedPercent != 0)
        {
            if (speed == 0) speed = 1;
            byte[] data;
            byte[] arg = Encoding.ASCII.GetBytes(Math.Abs(speed).ToString(CultureInfo.InvariantCulture));
            if (arg.Length == 2) data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x32, 0x40, arg[0], arg[1], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            else data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x32, 0x40, arg[0], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            SendCommand(data);
        }
    }
    /// <summary>
    /// Обрабатывает команду дальней фокусировки.
    /// </summary>
    /// <param name="speedPercent"></param>
    protected override void FocusFarContinuous(int speedPercent)
    {
        // Same scaling and zero rule as FocusNearContinuous, with the far-focus template.
        int speed = speedPercent * 62 / 100;
        if (speedPercent != 0)
        {
            if (speed == 0) speed = 1;
            byte[] data;
            byte[] arg = Encoding.ASCII.GetBytes(Math.Abs(speed).ToString(CultureInfo.InvariantCulture));
            if (arg.Length == 2) data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x31, 0x40, arg[0], arg[1], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            else data = new byte[]{ 0x43, 0x4d, 0x44, 0x3a, 0x50, 0x54, 0x5a, 0x20, 0x4d, 0x43, 0x54, 0x50, 0x2f, 0x31, 0x2e, 0x30,
      0x0a, 0x40, 0x30, 0x40, 0x31, 0x31, 0x40, arg[0], 0x0a, 0x45, 0x4e, 0x44, 0x0a };
            SendCommand(data);
        }
    }
    private void SendCommand(byte[] command)
    {
        // Each command opens and closes its own connection, so no connection is kept between
        // calls.
        TcpClient tcpClient = TcpClientFactory.CreateTcpClient();
        try
        {
            tcpClient.Connect(cameraAddress, cameraPort);
            NetworkStream stream = tcpClient.GetStream();
            stream.Write(command, 0, command.Length);
            //Дожидаемся ответа что все нормалек
            byte[] buff = new byte[2];
            // Blocks until the camera sends at least one byte or closes the connection. The bytes
            // read are not inspected.
            stream.Read(buff, 0, buff.Length);
            stream.Close();
        }
        finally
        {
            // Closes the client both on success and when Connect, Write or Read throws.
            tcpClient.Close();
        }
    }
}
