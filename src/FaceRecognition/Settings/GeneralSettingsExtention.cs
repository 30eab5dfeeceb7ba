/*
 * Adds a GeneralSettings extension that checks the configured Firebird host and port by opening a
 * TCP connection. It returns true when the connection succeeds. Any exception thrown during the
 * attempt is logged with the host and port, and the method then returns false.
 */
namespace FaceRecognition.Settings
{
    using System;
    using System.Net.Sockets;
    using System.Threading.Tasks;


    public static class GeneralSettingsExtention
    {
        /// <summary>
        /// Проверяет, доступен ли порт Firebird на сервере, пробуя подключиться к нему.
        /// </summary>
        public static async Task<bool> CheckFirebirdConnection(
            this GeneralSettings settings)
        {
            var host = settings.IpAddress.Trim();
            var port = settings.Port;
            var timeout = 500;
            try
            {
                using (var client = new TcpClient
                                    {
                                        SendTimeout = timeout,
                                        ReceiveTimeout = timeout
                                    })
                {
                    await client.ConnectAsync(host, port);
                    // The client is disposed when the using block ends, so the socket is closed
                    // right after the check.
                    return client.Connected;
                }
            }
            catch (Exception exc)
            {
                LogManager.LogException(exc, $"На удаленном сервере {host}:{port} недоступен порт СУБД Firebird");
            }
            return false;
        }
    }
}
