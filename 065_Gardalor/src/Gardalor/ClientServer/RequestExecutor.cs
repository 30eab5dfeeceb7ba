namespace Gardalor.ClientServer
{
    /// <summary>
    /// Sends one request to its server (ServerExecutor) and gives the answer's object; a failure is thrown, as
    /// ServerConnectionException when the server was not reached.
    /// </summary>
    public sealed class RequestExecutor : System.IDisposable
    {
        private ServerRequest _request;

        public RequestExecutor(ServerRequest request)
        {
            _request = request;
        }

        public object Execute()
        {
            try
            {
                return ServerExecutor.Execute(_request);
            }
            catch (System.Net.WebException ex) when (ex.Response == null)
            {
                throw new ServerConnectionException("Сервер " + _request.ServerUrl + " недоступен", ex);
            }
        }

        public void Dispose()
        {
            _request = null;
        }
    }
}
