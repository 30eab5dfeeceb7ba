using Gardalor.Configurator;
using Gardalor.GUI.Authentication;
using Gardalor.SelfDiagnostics.Issues;

namespace DordeTec.Utils.Auth
{
    /// <summary>
    /// Decides whether a login entered in the authentication dialog is let through; a check that cannot be made is
    /// reported as an issue (IssueHasBeenDetected), one that resolved itself as such.
    /// </summary>
    public interface IClientAuthorizationService
    {
        event IssueEventHandler IssueHasBeenDetected;

        event IssueEventHandler IssueHasBeenResolvedItself;

        bool TryAuthorize(UserCredentials credentials);
    }

    /// <summary>Starts the viewing client on this computer, logged in to a server.</summary>
    public interface IExternalClientLauncher
    {
        bool TryStartClient(int serverPort);

        void StartClient(UserCredentials credentials, string additionalCommandLineArguments = "");
    }

    /// <summary>The login asked for to start a client (the client's name as the caption) on a server ("ip:port").</summary>
    public class ClientCredentialsAndContextInfoSearcher : CaptionInfo
    {
        public ClientCredentialsAndContextInfoSearcher(string clientName, string serverAddress)
            : base(clientName, serverAddress)
        {
        }
    }
}

namespace Gardalor.MicroServicesFramework.Utils
{
    public static class TcpIpHelper
    {
        /// <summary>"ip:port".</summary>
        public static string CreateEndPointString(string ip, int port)
        {
            return ip + ":" + port;
        }
    }
}

namespace Gardalor.SelfDiagnostics.Issues
{
    using System.Collections.Generic;

    /// <summary>The problems a program reports to the self-diagnostics.</summary>
    public enum IssueCode
    {
        /// <summary>A login could not be checked (parameter: the user name).</summary>
        UnableToAuthenticate,

        /// <summary>A source (a channel, a device) lost its connection.</summary>
        ConnectionLost,

        /// <summary>The archive could not be written (078's SelfDiagnosticsActionProcessor, "simulateproblem").</summary>
        Archive,

        /// <summary>The processor is loaded (parameter: the load in percent; SelfDiagnosticsActionProcessor).</summary>
        HighLoadCpu,

        /// <summary>The memory is loaded (parameter: the load in percent; SelfDiagnosticsActionProcessor).</summary>
        HighLoadMemory
    }

    /// <summary>An issue with its parameters, as the message about it names them.</summary>
    public class IssueEventArgs
    {
        private readonly List<string> _parameters = new List<string>();

        public IssueEventArgs(IssueCode code)
        {
            Code = code;
        }

        public IssueCode Code { get; private set; }

        public IList<string> Parameters
        {
            get { return _parameters; }
        }

        public void AddIssueParam(string parameter)
        {
            _parameters.Add(parameter);
        }
    }

    public delegate void IssueEventHandler(IssueEventArgs issue);
}
