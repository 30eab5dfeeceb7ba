/*
 * Stream driver that finds the camera's data port before connecting. OpenStream takes the host
 * from the configured address and reads the camera's root HTTP page for a line announcing the
 * port. It hands over to the base class only when that port is positive. GetDataPort turns any
 * failure into 0, which makes OpenStream return false without calling the base. ValidateConnection
 * parses the same address parts and throws when the port part is not an integer.
 */
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;
using Basic.Utils.Network;
using System;
using System.Net;

namespace CameraStreaming
{
    /// <summary>
    /// Класс фрейм-провайдера.
    /// </summary>
    public class EtroVisionStreamDriver : EpnStreamDriver
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EtroVisionStreamDriver"/>
        /// </summary>
        public EtroVisionStreamDriver(ConnectionParameters connectionParams, SubStreamParameters subStreamParams)
            : base(connectionParams, subStreamParams)
        { }

        /// <summary>
        /// Подключает к камере.
        /// </summary>
        /// <param name="token">Токен отмены.</param>
        /// <returns>Успешность операции.</returns>
        protected override bool OpenStream(System.Threading.CancellationToken token)
        {
            // If the address has no host part, the whole address string is used as the host.
            Host = NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Host, DeviceSettings.Address);
            // Defaults to "80" when the address has no port part. int.Parse throws FormatException
            // on a port that is not numeric, and the parsed value is then replaced by the data
            // port.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Port, "80"));

            Port = GetDataPort();

            // Because && short-circuits, base.OpenStream is never called when the data port is 0
            // or negative.
            return Port > 0 && base.OpenStream(token);
        }

        /// <summary>
        /// выделение порта данных
        /// </summary>
        /// <returns></returns>
        private int GetDataPort()
        {
            try
            {
                string[] ansswer = HttpHelper2.GetLines(ConnectionContext, $@"http://{DeviceSettings.Address}/");
                Logger.Debug(
                    $"Defining the data port: {Environment.NewLine}Request: http://{DeviceSettings.Address}/{Environment.NewLine}Answer: {string.Join(" ", ansswer)}");
                int dataPort = 0;
                foreach (string infoString in ansswer)
                {
                    // Only the first line containing "nPort =" is used. If its extracted value
                    // does not parse, TryParse leaves dataPort at 0. When no line matches, the
                    // loop ends and 0 is returned as well.
                    if (infoString.Contains("nPort ="))
                    {
                        int.TryParse(TextParser.ExtractBetweenChars(infoString, "=", new char[] { ' ' }, new char[] { ';' }), out dataPort);
                        return dataPort;
                    }
                }
                return dataPort;
            }
            catch (Exception)
            {
                // A failed request or parse yields 0, which OpenStream treats as a failed open
                // rather than an exception.
                return 0;
            }

        }

        /// <summary>
        /// Возвращает адрес основного потока.
        /// </summary>
        /// <returns>Результат выполнения метода.</returns>
        protected override string GetMainStreamUrl() => null;

        /// <summary>
        /// Возвращает адрес дополнительного потока.
        /// </summary>
        /// <returns>Результат выполнения метода.</returns>
        protected override string GetSubStreamUrl() => null;

        /// <summary>
        /// Проверяет параметры подключения.
        /// </summary>
        public static void ValidateConnection(ConnectionParameters connectionParams, SubStreamParameters subStreamParams)
        {
            var networkCredential = new NetworkCredential(connectionParams.Login, connectionParams.Password);

            /*Address*/
            NetworkAddressHelper.GetAddressPart(connectionParams.Address, AddressPart.Host, connectionParams.Address);
            /*Port*/
            int.Parse(NetworkAddressHelper.GetAddressPart(connectionParams.Address, AddressPart.Port, "80"));
        }
    }
}
