namespace Gardalor.ClientServer
{
    /// <summary>
    /// Sends one request to its server (ServerExecutor) and gives the answer's object; a failure is thrown, as
    /// ServerConnectionException when the server was not reached.
    /// </summary>
    public sealed class RequestExecutor : System.IDisposable
    {
        private ServerRequest _request;

        private System.Collections.Generic.IList<object> _answer;

        private int _received;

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

        /// <summary>
        /// The answer's objects one by one, as a streamed processor sends them (RemoteArchiveFramesReceiver reads
        /// frames, their links and splitters so); the first call sends the request. Null after the last object.
        /// </summary>
        public object ReceiveObject()
        {
            if (_answer == null)
            {
                try
                {
                    _answer = ServerExecutor.Send(_request);
                }
                catch (System.Net.WebException ex) when (ex.Response == null)
                {
                    throw new ServerConnectionException("Сервер " + _request.ServerUrl + " недоступен", ex);
                }
            }
            return _received < _answer.Count ? _answer[_received++] : null;
        }

        public void Dispose()
        {
            _request = null;
            _answer = null;
        }
    }
}
