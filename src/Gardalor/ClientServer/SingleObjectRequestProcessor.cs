using System;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A request answered with one object: the request is validated (_ValidateRequestSafe), then ProcessAndGetResult
	/// gives the answer, which is sent as the stream's only object.
	/// </summary>
	public abstract class SingleObjectRequestProcessor<TRequest, TResult> : StreamedRequestProcessor<TRequest, TResult> where TRequest : ServerRequest
	{
		private DataQueue<TResult> _queue = new DataQueue<TResult>(1);
		private bool _workDone;

		protected SingleObjectRequestProcessor()
		{
			queueReader = _queue;
			MaxSentObjects = 1;
		}

		protected abstract TResult ProcessAndGetResult(TRequest request);

		/// <summary>Whether the result may be large; it is sent as any other answer.</summary>
		protected virtual bool IsBigResult
		{
			get { return false; }
		}

		protected override bool _WorkDone
		{
			get { return _workDone; }
		}

		protected override void _Initialize(TRequest request)
		{
		}

		protected override void _PrepareDataForSending(TRequest request)
		{
			_queue.Enqueue(ProcessAndGetResult(request));
			_workDone = true;
		}

		protected override void _Release()
		{
			_queue = null;
		}
	}
}
