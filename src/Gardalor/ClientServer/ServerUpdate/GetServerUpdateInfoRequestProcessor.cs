/*
 * Answers an authenticated request with a single ServerUpdateInfo object. The constructor hands a
 * one-slot DataQueue to the base as queueReader and caps sending at one object.
 * _PrepareDataForSending reads the info from the source, enqueues it and only then reports the
 * work as done. Validation also rejects requests whose product type name differs, ignoring case,
 * from the running product's.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer.ServerUpdate
	{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	internal class GetServerUpdateInfoRequestProcessor : Gardalor.ClientServer.StreamedRequestProcessor<GetServerUpdateInfoRequest, ServerUpdateInfo>
		{
		private readonly IUpdateInfoSource _serverUpdateInfoReader;

		private DataQueue<ServerUpdateInfo> _queue;
		private bool _workDone;

		// Constructors
		public GetServerUpdateInfoRequestProcessor(IUpdateInfoSource serverUpdateInfoReader)
			{
			_queue = new DataQueue<ServerUpdateInfo>(1, false, false);

			_serverUpdateInfoReader = serverUpdateInfoReader;
			// Throws ArgumentNullException when no update info source is given.
			if (serverUpdateInfoReader == null)
				throw new System.ArgumentNullException("serverUpdateInfoReader");

			queueReader = _queue;
			MaxSentObjects = 1;
			}

		// Methods
		public override string ToString()
			{
			return "ServerInfoRequestProcessor";
			}

		protected override void _Initialize(GetServerUpdateInfoRequest request)
			{
			}

		protected override void _PrepareDataForSending(GetServerUpdateInfoRequest request)
			{
			ServerUpdateInfo serverUpdateInfo = _serverUpdateInfoReader.GetServerUpdateInfo();
			_queue.Enqueue(serverUpdateInfo);
			// Set after the enqueue, so the base sees the work as done only once the object is
			// queued.
			_workDone = true;
			}

		protected override bool _WorkDone
			{
			get { return _workDone; }
			}

		protected override void _Release()
			{
			// Drops this class's queue reference on release.
			_queue = null;
			}

		protected override System.Exception _ValidateRequestSafe(GetServerUpdateInfoRequest request)
			{
			var authorizationException = base._ValidateRequestSafe(request);

			// Base validation, including authorization, runs before the product type check.
			if (authorizationException != null) return authorizationException;

			string thisInitiatorProductTypeName = AppVersion.GetCurrentProduct().GetProductTypeName().ToLowerInvariant();
			string thisTargetProductTypeName = request.ProductTypeName.ToLowerInvariant();

			// The message's first value is the request's product type name and the second is this
			// server's.
			if (thisInitiatorProductTypeName != thisTargetProductTypeName)
				return new ServerUpdateException(
					string.Format(
						"Не верный тип продукта. Инициатор имеет тип продукта {0}, конечный сервер - {1}.",
						thisTargetProductTypeName,
						thisInitiatorProductTypeName));

			return null;
			}
		}
	}
