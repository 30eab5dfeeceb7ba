/*
 * Starts an external client automatically once a server named on the command line comes online.
 * The constructor decides once whether all connection values are present and builds the
 * credentials. LaunchClientIfNeeded then polls the server with a server-info request every five
 * seconds and launches the client on the first success, giving up after about ten minutes.
 */
namespace DordeTec
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using Gardalor;
    using Gardalor.ClientServer;
    using Gardalor.Configurator;
    using DordeTec.Utils;

    public class ClientAutostarter
    {
        private readonly bool _needtoRunClient;
        private readonly UserCredentials _credentials;

        private const int TimeToWaitLimitInMinutes = 10;

        public ClientAutostarter(CommandLineArgs cmdLineArgs)
        {
            if(cmdLineArgs == null)
            {
                return;
            }

            var username = cmdLineArgs.UserName;
            var passHash = cmdLineArgs.PassHash;
            var serverIp = cmdLineArgs.ServerIp;
            var serverPort = cmdLineArgs.ServerPort;
            var auth = cmdLineArgs.IsExternalUser ? UserType.External : UserType.Native;

            // A port of -1 means none was given; with any value missing, autostart stays off and
            // _credentials stays null.
            _needtoRunClient = serverPort != -1
            && !string.IsNullOrEmpty(serverIp)
            && !string.IsNullOrEmpty(username)
            && !string.IsNullOrEmpty(passHash);

            if (_needtoRunClient)
            {
                _credentials = new UserCredentials(serverIp, serverPort, username, passHash, auth);
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await; exceptions never reach
        /// the caller and are only logged here.
        /// </summary>
        public async void LaunchClientIfNeeded()
        {
            try
            {
                if (!_needtoRunClient) return;

                var needToRunClientResultTask = WaitServerOnlineAsync();
                var needToRunClientResult = await needToRunClientResultTask;

                if (!needToRunClientResult) return;

                var clientLauncher = new ExternalClientLauncher();
                clientLauncher.StartClient(_credentials, "");
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "error when trying to autostart client");
            }
        }

        private async Task<bool> WaitServerOnlineAsync()
        {
            var stopwatch = Stopwatch.StartNew();
            // Checked before each attempt, so polling ends at the first check after ten whole
            // minutes have elapsed, and false is returned.
            while (stopwatch.Elapsed.Minutes < TimeToWaitLimitInMinutes)
            {
                // The blocking check runs on a long-running task so it does not occupy a pool
                // thread while the request waits.
                var serverIsOnline = await Task<bool>.Factory.StartNew(CheckServerOnline, TaskCreationOptions.LongRunning).ConfigureAwait(false);

                if (serverIsOnline)
                {
                    stopwatch.Reset();
                    return true;
                }
                else
                {
                    await Task.Delay(5000);
                }
            }

            return false;
        }

        private bool CheckServerOnline()
        {
            try
            {
                // Any exception from building or executing the request counts as offline; a
                // request that completes counts as online.
                using (var connection = new RequestExecutor(new ServerInfoRequest(EndpointFormatter.CreateServerUri(_credentials.ServerInfo, _credentials.ServerPort))))
                {
                    connection.Execute();
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
