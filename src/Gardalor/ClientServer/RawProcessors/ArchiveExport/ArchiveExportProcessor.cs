using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Archiving.ArchiveExport;
using ArchiveChannelInfo = Gardalor.Archiving.ArchiveExport.ArchiveChannelInfo;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer.RawProcessors.ArchiveExport
{
	/// <summary>
	/// Where an export reads the channels' archive frames: the server's archive frames receivers, for a user
	/// (ArchiveFileExporter's callers: ArchiveChannelContext).
	/// </summary>
	public abstract class ExportContext
	{
		protected ExportContext(ArchiveFramesReceiverFabric framesReceiverFabric, User user)
		{
			FramesReceiverFabric = framesReceiverFabric;
			User = user;
		}

		public ArchiveFramesReceiverFabric FramesReceiverFabric { get; }

		public User User { get; }
	}

	/// <summary>
	/// Exports the first channel of a request from the archive into an MP4 file on a thread of its own: its video
	/// frames between the request's times, as stored (H.264 as avc1 samples, other codecs as whole JPEG samples, no
	/// re-encoding), then calls the completion or the error callback.
	/// </summary>
	public sealed class ArchiveExportProcessor : IArchiveExportProcessor
	{
		private readonly FrameDecodingService _frameDecodingService;
		private readonly Action<ArchiveExportCompletion> _completed;
		private readonly Action<ExportArchiveErrorType> _error;
		private readonly Action<RawFrameWrapper, Guid, int, bool> _representVideoFrame;
		private readonly Action<Guid> _channelExportStarted;
		private readonly Action<Guid> _channelExportStopped;
		private readonly ExportContext _context;
		private readonly ManualResetEvent _stop = new ManualResetEvent(false);
		private Thread _thread;

		public ArchiveExportProcessor(FrameDecodingService frameDecodingService, Action<ArchiveExportCompletion> completed,
			Action<ExportArchiveErrorType> error, Action<RawFrameWrapper, Guid, int, bool> representVideoFrame,
			Action<Guid> channelExportStarted, Action<Guid> channelExportStopped, ExportContext context)
		{
			_frameDecodingService = frameDecodingService;
			_completed = completed;
			_error = error;
			_representVideoFrame = representVideoFrame;
			_channelExportStarted = channelExportStarted;
			_channelExportStopped = channelExportStopped;
			_context = context;
		}

		void IArchiveExportProcessor.StartExport(ArchiveExportRequest request)
		{
			_thread = new Thread(() => Export(request)) { IsBackground = true, Name = "ArchiveExport" };
			_thread.Start();
		}

		void IDisposable.Dispose()
		{
			_stop.Set();
			if (_thread != null)
				_thread.Join();
		}

		private void Export(ArchiveExportRequest request)
		{
			List<Mp4Writer.Sample> frames;
			ArchiveChannelInfo channel = request.Channels.Find(c => request.ChannelFilter(c.Id));
			try
			{
				_channelExportStarted(channel.Id);
				frames = ReadFrames(channel.Id, request);
				_channelExportStopped(channel.Id);
			}
			catch (Exception ex)
			{
				LoggerFactory.LogErrorWithMessage(ex, "Archive export: error reading the archive");
				_error(ExportArchiveErrorType.ExporterError);
				return;
			}
			if (frames.Count == 0)
			{
				_error(ExportArchiveErrorType.ExporterError);
				return;
			}
			string path = request.Parts[0];
			if (!Directory.Exists(Path.GetDirectoryName(path)))
			{
				_error(ExportArchiveErrorType.DestinationDirectoryError);
				return;
			}
			try
			{
				using (var file = new FileStream(path, request.OverwriteExisting ? FileMode.Create : FileMode.CreateNew))
					Mp4Writer.Write(file, frames, request.UseTimestamps, request.Speed);
			}
			catch (IOException ex)
			{
				LoggerFactory.LogErrorWithMessage(ex, "Archive export: error writing the file");
				_error(ExportArchiveErrorType.DestinationFileError);
				return;
			}
			_completed(new ArchiveExportCompletion(request.Parts, frames.Count));
		}

		/// <summary>The channel's video frames from the start time up to the end time (or the archive's end), oldest first.</summary>
		private List<Mp4Writer.Sample> ReadFrames(Guid channelId, ArchiveExportRequest request)
		{
			var taker = new FramesTaker(request, (frame, index) => _representVideoFrame(frame, channelId, index, frame.IsIFrame));
			var receiverParams = new ArchiveFramesReceiverParams(Guid.NewGuid(), channelId,
				new FrameLink(channelId, request.StartTime, null), null, Guid.NewGuid(), true, 1, false, false, false, false,
				SearchTypes.Nearest, false);
			ArchiveFramesReceiverBase receiver = _context.FramesReceiverFabric.GetFramesReceiver(receiverParams, taker, 25, _context.User);
			receiver.Run();
			WaitHandle.WaitAny(new WaitHandle[] { taker.Done, _stop });
			receiver.Stop();
			lock (taker.Frames)
				return new List<Mp4Writer.Sample>(taker.Frames);
		}

		/// <summary>Keeps each video frame once, in time order, until one lies past the end or the archive ends.</summary>
		private sealed class FramesTaker : Gardalor.Archiving.FrameCallback
		{
			private readonly ArchiveExportRequest _request;
			private readonly Action<RawFrameWrapper, int> _represent;
			public readonly List<Mp4Writer.Sample> Frames = new List<Mp4Writer.Sample>();
			public readonly ManualResetEvent Done = new ManualResetEvent(false);

			public FramesTaker(ArchiveExportRequest request, Action<RawFrameWrapper, int> represent)
			{
				_request = request;
				_represent = represent;
			}

			public void SendMessage(ArchiveFramesMessage message)
			{
				if (message.isEndOfData)
					Done.Set();
				if (message.frame == null || message.frameType != FrameTypes.Video)
					return;
				lock (Frames)
				{
					foreach (RawFrameWrapper frame in message.frame.FrameWithDepends)
					{
						if (frame.TimeStamp > _request.EndTime)
						{
							Done.Set();
							return;
						}
						if (frame.TimeStamp < _request.StartTime && !frame.IsH264
							|| Frames.Count > 0 && frame.TimeStamp <= Frames[Frames.Count - 1].Time
							|| !_request.CameraFilter(frame))
							continue;
						// An H.264 stream starts at a key frame: frames before the first one cannot be decoded.
						if (Frames.Count == 0 && frame.IsH264 && !frame.IsIFrame)
							continue;
						var data = frame.UndecodedRefData;
						var copy = new byte[data.Length];
						Buffer.BlockCopy(data.Buffer, data.Offset, copy, 0, data.Length);
						_represent(frame, Frames.Count);
						Frames.Add(new Mp4Writer.Sample(frame.TimeStamp, frame.IsH264, frame.IsIFrame, copy));
					}
				}
			}

			public void SetCompleted(bool completed)
			{
				Done.Set();
			}

			public bool CanAcceptFrames()
			{
				return true;
			}
		}
	}
}
