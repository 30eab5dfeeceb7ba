using System;
using System.Net;
using Gardalor.ClientServer;

namespace Gardalor.ClientServer
{
    /// <summary>A request's object from its server (ServerExecutor), its failures by what the client tells the user.</summary>
    public static class ServerRequestExtensions
    {
        /// <summary>
        /// The first object of the answer; an answer refused for want of credentials or of a licence, or a server not
        /// reached, ends in the client's exception for it (the server's own exceptions come as they are).
        /// </summary>
        public static object Execute(this ServerRequest request)
        {
            try
            {
                return ServerExecutor.Execute(request);
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw new ServerConnectionException(ex.Message, ex);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new ServerNotAuthentificatedException(ex.Message);
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ServerLicenseException(ex.Message);
                throw new ServerRequestErrorException(ex.Message);
            }
        }
    }

    /// <summary>The server refused the request for want of a licence.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerLicenseException : GardalorException
    {
        public ServerLicenseException(string message) : base(message)
        {
        }

        protected ServerLicenseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>The server has no configuration to answer from.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerNotConfiguredException : GardalorException
    {
        public ServerNotConfiguredException(string message) : base(message)
        {
        }

        protected ServerNotConfiguredException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>The server's configuration is not one it can work with.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerIncorrectConfigException : GardalorException
    {
        public ServerIncorrectConfigException(string message) : base(message)
        {
        }

        protected ServerIncorrectConfigException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>The server's archive files are damaged.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerArchiveFilesCorrupted : GardalorException
    {
        public ServerArchiveFilesCorrupted(string message) : base(message)
        {
        }

        protected ServerArchiveFilesCorrupted(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

namespace Gardalor.MonitoringClient
{
    /// <summary>The monitoring client's requests to its monitoring server.</summary>
    public static class ServerRequester
    {
        public static object ReceiveObject(ServerRequest request)
        {
            return request.Execute();
        }

        /// <summary>Null when the server carried the command out; otherwise why not (logged).</summary>
        public static Exception SendCommand(CommandRequest request)
        {
            try
            {
                request.Execute();
                return null;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "Команда " + request.GetType().Name + " не выполнена");
                return ex;
            }
        }
    }

    /// <summary>A server's address as the user types it: a host, with a port after ':' or not.</summary>
    public static class AddressHelper
    {
        public static bool IsValidAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;
            Uri uri;
            return Uri.TryCreate(address.Contains("://") ? address : "http://" + address, UriKind.Absolute, out uri)
                && uri.HostNameType != UriHostNameType.Unknown && uri.AbsolutePath == "/";
        }
    }
}
