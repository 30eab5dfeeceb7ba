/*
 * Answers an address request with one fixed string and ends the stream. Each
 * _PrepareDataForSending call queues the reply and marks the work done, and MaxSentObjects is set
 * to 1.
 */
using Gardalor.IpDevices.Checkup.Events;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    class UpdateServerUrlRequestProcessor : StreamedRequestProcessor<SAUAddressRequest, string>
    {
        DataQueue<string> _queue;
        bool _workDone;
        public UpdateServerUrlRequestProcessor()
        {
            // A capacity of one fits the single reply.
            _queue = new DataQueue<string>(1, false, false);
            MaxSentObjects = 1;
            queueReader = _queue;
        }

        protected override void _Initialize(SAUAddressRequest request)
        { }

        protected override void _PrepareDataForSending(SAUAddressRequest request)
        {
            _queue.Enqueue("We do not have SAU");
            _workDone = true;
        }


        protected override bool _WorkDone { get { return _workDone; } }
        protected override void _Release()
        {
            _queue = null;
        }
    }
}
