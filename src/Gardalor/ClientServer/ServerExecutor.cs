using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The client side of binary requests: a ServerRequest is POSTed (BinarySerializer's bytes) to the root of its
    /// server's address, where ClientServerMgr hands it to its processor. Execute returns the first object of the
    /// answer (null when there is none); an exception the processor ended in is thrown here again.
    /// </summary>
    public static class ServerExecutor
    {
        public static object Execute(ServerRequest request)
        {
            var answer = Send(request);
            return answer.Count == 0 ? null : answer[0];
        }

        /// <summary>Null when the request could not be executed; the reason is logged.</summary>
        public static object TryExecute(ServerRequest request)
        {
            try
            {
                return Execute(request);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger("ClientServer").LogException(ex, "Запрос " + request.GetType().Name + " к " + request.ServerUrl + " не выполнен");
                return null;
            }
        }

        internal static IList<object> Send(ServerRequest request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(request.ServerUrl.TrimEnd('/') + "/");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/octet-stream";
            webRequest.Timeout = request.TimeoutMs;
            var body = BinarySerializer.Serialize(request);
            using (var stream = webRequest.GetRequestStream())
                stream.Write(body, 0, body.Length);
            try
            {
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                    return ReadObjects(response);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse
                && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.InternalServerError)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    var serverError = ReadObjects(response);
                    if (serverError.Count == 1 && serverError[0] is Exception)
                        throw (Exception)serverError[0];
                }
                throw;
            }
        }

        private static IList<object> ReadObjects(HttpWebResponse response)
        {
            var objects = new List<object>();
            using (var bytes = new MemoryStream())
            {
                using (var stream = response.GetResponseStream())
                    stream.CopyTo(bytes);
                bytes.Position = 0;
                while (bytes.Position < bytes.Length)
                    objects.Add(BinarySerializer.DeserializeSafe(bytes));
            }
            return objects;
        }
    }

    /// <summary>Sends a client's command to its server (ServerExecutor); the command's answer carries no data.</summary>
    public static class CommandServerFacade
    {
        public static void ExecuteCommand(CommandRequest request)
        {
            ServerExecutor.Send(request);
        }
    }

    /// <summary>Copies of requests and the objects they carry, made by serialization.</summary>
    public static class RequestCloner
    {
        public static T Clone<T>(T value)
        {
            return BinarySerializer.DeepClone(value);
        }

        /// <summary>A copy of a request carried inside another (a proxied request), as the type it is read as.</summary>
        public static T Deserialize<T>(ServerRequest request) where T : ServerRequest
        {
            return (T)BinarySerializer.DeepClone(request);
        }
    }
}
