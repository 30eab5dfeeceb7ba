/*
 * Exports one archive channel's time range into a temporary .mp4 file with a unique name and
 * returns it as a read stream. ExportToStream starts the export processor and blocks on a
 * manual-reset event until the completion or error callback sets Result and signals it. Dispose
 * releases the processor, deletes the temp file and frees the event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor.Archiving.ArchiveExport;
using Gardalor.ClientServer.RawProcessors.ArchiveExport;
using Gardalor.RealTimeFrameProviding;

sealed class ArchiveFileExporter : IDisposable
{
	private const string TempFileExtension = ".mp4";

	private readonly ArchiveExportProcessor _exportProcessor;

	private readonly string _tempFilePath;

	private ExportResult _result;

	private readonly EventWaitHandle _completedEvent = new ManualResetEvent(false);

	public ArchiveFileExporter(FrameDecodingService frameDecodingService, ExportContext exportContext)
	{
		_tempFilePath = CreateTempFilePath();
		_exportProcessor = new ArchiveExportProcessor(frameDecodingService, OnExportCompleted, OnExportError, OnRepresentVideoFrame, OnChannelExportStarted, OnChannelExportStopped, exportContext);
	}

	public ExportResult Result
	{
		get
		{
			return _result;
		}
		private set
		{
			_result = value;
		}
	}

	public FileStream ExportToStream(ArchiveChannelInfo channel, bool needMuxing, DateTime startExportTime, DateTime endExportTime, double speed, bool exportArchiveFromPatcher)
	{
		List<ArchiveChannelInfo> channels = new List<ArchiveChannelInfo>();
		channels.Add(channel);
		List<string> parts = new List<string> { _tempFilePath };
		ArchiveExportRequest request = new ArchiveExportRequest(channels, needMuxing, startExportTime, endExportTime, ExportType.VideoAsFirstChannel, parts, speed, ChannelFilterFactory.Create(), CameraFilterFactory.Create(), false, true, exportArchiveFromPatcher);
		// Resetting to Undefined matters because an error type that OnExportError does not map
		// leaves Result as Undefined, so the caller still gets null.
		Result = ExportResult.Undefined;
		((IArchiveExportProcessor)_exportProcessor).StartExport(request);
		// Waits with no timeout, so the calling thread hangs if neither callback ever runs.
		_completedEvent.WaitOne();
		if (Result == ExportResult.SuccessfullyCompleted)
		{
			// The file stays on disk until Dispose deletes it.
			return File.OpenRead(_tempFilePath);
		}
		return null;
	}

	public void Dispose()
	{
		((IArchiveExportProcessor)_exportProcessor).Dispose();
		DeleteTempFile(_tempFilePath);
		_completedEvent.Dispose();
	}

	private static void OnChannelExportStopped(Guid channelId)
	{
	}

	private static void OnChannelExportStarted(Guid channelId)
	{
	}

	private static void OnRepresentVideoFrame(RawFrameWrapper rawFrameWrapper, Guid guid, int arg3, bool arg4)
	{
	}

	private static string CreateTempFilePath()
	{
		var fileName = $"{Guid.NewGuid()}{TempFileExtension}";
		return Path.Combine(Path.GetTempPath(), fileName);
	}

	/// <summary>
	/// A failed deletion is logged rather than thrown, so Dispose still goes on to dispose the wait
	/// handle.
	/// </summary>
	private static void DeleteTempFile(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "Archive exporter: error while deleting temporary file");
		}
	}

	/// <summary>
	/// Any error type not listed leaves Result unchanged but still releases the waiting caller.
	/// </summary>
	private void OnExportError(ExportArchiveErrorType errorType)
	{
		switch (errorType)
		{
			case ExportArchiveErrorType.ExporterError:
				Result = ExportResult.ConversionError;
				break;
			case ExportArchiveErrorType.DestinationFileError:
				Result = ExportResult.FileCreationError;
				break;
			case ExportArchiveErrorType.DiskSpaceError:
				Result = ExportResult.NotEnoughSpace;
				break;
			case ExportArchiveErrorType.DestinationDirectoryError:
				Result = ExportResult.FileCreationError;
				break;
		}
		_completedEvent.Set();
	}

	private void OnExportCompleted(ArchiveExportCompletion completion)
	{
		Result = ExportResult.SuccessfullyCompleted;
		_completedEvent.Set();
	}
}
