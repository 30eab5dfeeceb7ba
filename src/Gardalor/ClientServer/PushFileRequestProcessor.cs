using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Receives a zip file pushed in packets (PushFileRequest), one request a packet, and unpacks it into
	/// TargetDirectoryPath when the last packet has come. The packets are written beside that folder
	/// (TargetDirectoryPath + ".zip"); a receive lasts over the processors of its packets (one is made a request),
	/// so it is kept by its folder. A receive whose next packet does not come within WaitNextPacketTimeoutMs, or whose
	/// packet does not continue the file, is aborted; a cancelling request drops it.
	/// </summary>
	public abstract class PushFileRequestProcessor<TRequest> : RequestProcessor<TRequest> where TRequest : PushFileRequest
	{
		private static readonly Dictionary<string, Receive> Receives = new Dictionary<string, Receive>(StringComparer.OrdinalIgnoreCase);

		private readonly IAuthorizator _authorizator;
		private readonly PlatformServicesProvider _platformServicesProvider;

		protected PushFileRequestProcessor(IAuthorizator authorizator, PlatformServicesProvider platformServicesProvider)
		{
			_authorizator = authorizator;
			_platformServicesProvider = platformServicesProvider;
			WaitNextPacketTimeoutMs = ServerRequest.DefaultTimeoutMs;
		}

		protected abstract string TargetDirectoryPath { get; }

		protected int WaitNextPacketTimeoutMs { get; set; }

		protected virtual void BeforeReceiveStarted()
		{
		}

		protected virtual void AfterReceiveFinished()
		{
		}

		protected virtual void AfterReceiveCancelled()
		{
		}

		protected virtual void AfterReceiveAborted()
		{
		}

		protected override Exception _ValidateRequestSafe(TRequest request)
		{
			if (_authorizator.AuthenticateSuperUser(request.AuthInfo) || _authorizator.CanConfigure(request.AuthInfo))
				return null;
			CheckAntiFloodWhenIncorrectLoginOrPassword();
			return new ServerAccessDeniedException(GetType().Name);
		}

		protected override void ProcessRequestInternal(TRequest request)
		{
			var directoryPath = TargetDirectoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			lock (Receives)
			{
				Receive receive;
				Receives.TryGetValue(directoryPath, out receive);
				if (request.IsCancelled)
				{
					if (receive != null)
						Drop(directoryPath, receive);
					AfterReceiveCancelled();
					return;
				}
				if (request.IsFirstPacket)
				{
					if (receive != null)
						Drop(directoryPath, receive);
					BeforeReceiveStarted();
					receive = new Receive(directoryPath + ".zip");
					Directory.CreateDirectory(Path.GetDirectoryName(receive.FilePath));
					File.Delete(receive.FilePath);
					Receives[directoryPath] = receive;
				}
				else if (receive == null || receive.ReceivedBytes != request.BytesOffset)
				{
					if (receive != null)
						Drop(directoryPath, receive);
					AfterReceiveAborted();
					throw new RequestProcessorException(string.Format("Пакет файла (смещение {0}) не продолжает принимаемый файл", request.BytesOffset));
				}
				try
				{
					var bytes = request.Bytes ?? new byte[0];
					using (var stream = new FileStream(receive.FilePath, FileMode.OpenOrCreate, FileAccess.Write))
					{
						stream.Position = receive.ReceivedBytes;
						stream.Write(bytes, 0, bytes.Length);
					}
					receive.ReceivedBytes += bytes.Length;
					if (request.IsLastPacket)
					{
						Drop(directoryPath, receive, false);
						_platformServicesProvider.GetZipUtilsService().Unzip(receive.FilePath, directoryPath);
						File.Delete(receive.FilePath);
						AfterReceiveFinished();
						return;
					}
				}
				catch (Exception)
				{
					Drop(directoryPath, receive);
					AfterReceiveAborted();
					throw;
				}
				receive.WaitNextPacket(WaitNextPacketTimeoutMs, () => OnNextPacketTimedOut(directoryPath, receive));
			}
		}

		private void OnNextPacketTimedOut(string directoryPath, Receive receive)
		{
			lock (Receives)
			{
				Receive current;
				if (!Receives.TryGetValue(directoryPath, out current) || current != receive)
					return;
				Drop(directoryPath, receive);
				AfterReceiveAborted();
			}
		}

		private static void Drop(string directoryPath, Receive receive, bool deleteFile = true)
		{
			Receives.Remove(directoryPath);
			receive.WaitNextPacket(Timeout.Infinite, null);
			if (deleteFile && File.Exists(receive.FilePath))
				File.Delete(receive.FilePath);
		}

		private sealed class Receive
		{
			private Timer _timer;

			public Receive(string filePath)
			{
				FilePath = filePath;
			}

			public string FilePath { get; private set; }

			public long ReceivedBytes { get; set; }

			public void WaitNextPacket(int timeoutMs, Action onTimedOut)
			{
				if (_timer != null)
					_timer.Dispose();
				_timer = onTimedOut == null ? null : new Timer(state => onTimedOut(), null, timeoutMs, Timeout.Infinite);
			}
		}
	}
}
