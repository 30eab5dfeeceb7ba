using System;
using System.Collections.Generic;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The processor of a request answered with data: after a successful _ValidateRequestSafe and _Initialize,
    /// _PrepareDataForSending is called until the work is done (_WorkDone), and what it put into the queue
    /// (queueReader) is sent, MaxSentObjects objects a portion (0: any number); _Release ends the request. The portion
    /// bounds one write, not the answer: GetLogsRequestProcessor (5 a portion) sends its statuses until the zip is made,
    /// then the whole zip in chunks. Here the answer is one list, so every portion goes into it.
    /// </summary>
    public abstract class StreamedRequestProcessor<TRequest, TData> : ChannelHandle, IServerRequestProcessor where TRequest : ServerRequest
    {
        /// <summary>The processors of this kind answering a request now (the server's overload check reads it).</summary>
        public static int ActiveSRProcessors;

        /// <summary>The processors of this kind started since the server's status last cleared the count.</summary>
        public static int SRProcessorsCounter;

        protected IQueueReader<TData> queueReader;

        protected int MaxSentObjects;

        /// <summary>
        /// False when the queued objects are an answer's bytes serialized already (a proxied answer): they are sent
        /// as they are (SerializedResponseData).
        /// </summary>
        protected virtual bool NeedSerializeResponseData
        {
            get { return true; }
        }

        protected abstract bool _WorkDone { get; }

        protected abstract void _Initialize(TRequest request);

        protected abstract void _PrepareDataForSending(TRequest request);

        protected abstract void _Release();

        protected virtual Exception _ValidateRequestSafe(TRequest request)
        {
            return null;
        }

        protected void CheckAntiFloodWhenIncorrectLoginOrPassword()
        {
            System.Threading.Thread.Sleep(RequestProcessor<TRequest>.AntiFloodDelayMs);
        }

        public IList<object> Process(ServerRequest request)
        {
            System.Threading.Interlocked.Increment(ref SRProcessorsCounter);
            System.Threading.Interlocked.Increment(ref ActiveSRProcessors);
            try
            {
                return ProcessRequest(request);
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref ActiveSRProcessors);
            }
        }

        private IList<object> ProcessRequest(ServerRequest request)
        {
            var typedRequest = (TRequest)GetRequestToProcess(request);
            var sent = new List<object>();
            var error = _ValidateRequestSafe(typedRequest);
            if (error != null)
                throw error;
            _Initialize(typedRequest);
            try
            {
                while (true)
                {
                    var workDone = _WorkDone;
                    if (!workDone)
                        _PrepareDataForSending(typedRequest);
                    if (!queueReader.HasData)
                    {
                        if (workDone)
                            break;
                        continue;
                    }
                    var item = (object)queueReader.Dequeue();
                    sent.Add(NeedSerializeResponseData ? item : new SerializedResponseData((byte[])item));
                }
            }
            finally
            {
                _Release();
            }
            return sent;
        }
    }

    /// <summary>Bytes of an answer serialized already, written to the client as they are.</summary>
    public sealed class SerializedResponseData
    {
        public SerializedResponseData(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; private set; }
    }
}
