/*
 * Decodes frames in a separate helper process. All instances share one host process and one pool
 * request buffer, and each instance has its own session with a request buffer and a reply buffer.
 * A decode made while the session count is zero starts the process, and each instance's first
 * decode adds its session. Releasing the last session, or calling ShutdownPool, tells the process
 * to close, then waits for it or kills it. Where both locks are held, syncRoot is taken before
 * poolSyncRoot.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Logging;
using Decoders.Windows.Format.NMjpeg;

internal class ExternalProcessJpegDecoder : JpegDecoderBase
{
	~ExternalProcessJpegDecoder()
	{
		// The finalizer releases the session, so an instance that is never released still leaves
		// the pool count.
		this.ReleaseDecoder();
	}

	/// <summary>
	/// A pool command is the command as a 4-byte int followed by the 16-byte session GUID, 20 bytes
	/// in all; the overload below writes only the 4-byte command.
	/// </summary>
	private static byte[] BuildCommand([In] ExternalProcessJpegDecoder.PoolCommand command, [In] Guid session)
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		binaryWriter.Write((int)command);
		binaryWriter.Write(session.ToByteArray());
		return memoryStream.ToArray();
	}

	private static byte[] BuildCommand([In] ExternalProcessJpegDecoder.PoolCommand command)
	{
		MemoryStream memoryStream = new MemoryStream();
		new BinaryWriter(memoryStream).Write((int)command);
		return memoryStream.ToArray();
	}

	public override bool DecodeFrame(IReferencedBytes frame, ref byte[] rgbBuffer, ref byte[] scaledBytes, ref Ipp_JPEG_SAMPLING sampling, ref int channels, ref int scaledWidth, ref int scaledHeight, ref int width, ref int height, ref int reserved)
	{
		try
		{
			lock (this.syncRoot)
			{
				// A released decoder never reopens a session and only reports failure.
				if (this.released)
				{
					return false;
				}
				lock (ExternalProcessJpegDecoder.poolSyncRoot)
				{
					int poolSessions = ExternalProcessJpegDecoder.poolSessionCount;
					// A zero session count starts a new pool: a fresh id names a 1024-byte request
					// buffer and is passed on the command line of the newly started host process.
					if (poolSessions == 0)
					{
						ExternalProcessJpegDecoder.poolId = Guid.NewGuid();
						ExternalProcessJpegDecoder.poolRequestBuffer = new SharedBuffer<byte[]>("McInvokePool_" + ExternalProcessJpegDecoder.poolId.ToString("N"), SharedBufferDirection.Writing, 1024L);
						ExternalProcessJpegDecoder.poolProcess = new Process
						{
							StartInfo = 
							{
								FileName = Path.Combine(AppPaths.GetDataRootPath(), ProcessNames.NjpegDecoderHost + ".exe"),
								Arguments = string.Format("-poolid {0}", ExternalProcessJpegDecoder.poolId)
							}
						};
						ExternalProcessJpegDecoder.poolProcess.Start();
					}
				}
				if (!this.sessionOpened)
				{
					ExternalProcessJpegDecoder.poolSessionCount++;
					// The session buffers are named from the session GUID with _r and _w suffixes:
					// 2 MiB for the frames written and 3 MiB for the replies read.
					this.sessionWriter = new SharedBuffer<byte[]>("McInvokeSession_" + this.sessionId.ToString("N") + "_r", SharedBufferDirection.Writing, SessionRequestSize);
					lock (ExternalProcessJpegDecoder.poolSyncRoot)
					{
						ExternalProcessJpegDecoder.poolRequestBuffer.WriteBytes(ExternalProcessJpegDecoder.BuildCommand(ExternalProcessJpegDecoder.PoolCommand.AddSession, this.sessionId), Timeout);
					}
					this.sessionReader = new SharedBuffer<byte[]>("McInvokeSession_" + this.sessionId.ToString("N") + "_w", SharedBufferDirection.Reading, SessionResponseSize);
					this.sessionOpened = true;
				}
				// Each call is one round trip: the compressed frame goes out, then the call waits
				// up to Timeout for the reply.
				this.sessionWriter.WriteBytes(frame.Buffer, frame.Offset, frame.Length, Timeout);
				byte[] reply;
				this.sessionReader.ReadBytes(out reply, Timeout);
				// The reply holds the width in bytes 0 to 3 and the height in bytes 4 to 7; pixel
				// data starts at offset 8, which DecodeWithResize is told to skip.
				int replyWidth = BitConverter.ToInt32(reply, 0);
				int replyHeight = BitConverter.ToInt32(reply, 4);
				width = replyWidth;
				height = replyHeight;
				this.DecodeWithResize(reply, 8, replyWidth, replyHeight, out rgbBuffer, out scaledBytes, out scaledWidth, out scaledHeight);
				channels = 3;
				sampling = Ipp_JPEG_SAMPLING.JPEG_411_BOTTOM_LEFT;
			}
		}
		catch (Exception ex)
		{
			// Any exception is logged and reported as false instead of being thrown.
			ErrorLogger.GetLogger("ErrorDecoder").LogInfoException(ex, "Ошибка при полном декодировании кадра NJPEG");
			return false;
		}
		return true;
	}

	public static void ShutdownPool()
	{
		// Sends CloseProcess, disposes the request buffer and zeroes the session count, so the
		// next decode starts a new pool. The finally block still runs if sending fails and gives
		// the process up to Timeout to exit before killing it.
		try
		{
			SharedBuffer<byte[]> poolRequest = ExternalProcessJpegDecoder.poolRequestBuffer;
			if (poolRequest != null)
			{
				poolRequest.WriteBytes(ExternalProcessJpegDecoder.BuildCommand(ExternalProcessJpegDecoder.PoolCommand.CloseProcess), Timeout);
				poolRequest.Dispose();
				ExternalProcessJpegDecoder.poolRequestBuffer = null;
			}
			ExternalProcessJpegDecoder.poolSessionCount = 0;
		}
		catch (Exception ex)
		{
			ErrorLogger.Error(ex, "F33C4A2A-8150-4737-BEEA-B659FF2C4B78");
		}
		finally
		{
			Process pool = ExternalProcessJpegDecoder.poolProcess;
			if (pool != null)
			{
				if (!pool.WaitForExit(Timeout))
				{
					pool.Kill();
				}
				pool.Dispose();
				ExternalProcessJpegDecoder.poolProcess = null;
			}
		}
	}

	public override void ReleaseDecoder()
	{
		try
		{
			lock (this.syncRoot)
			{
				bool isReleased = this.released;
				if (!isReleased)
				{
					this.released = true;
					// Only an opened session is removed; when the count drops to zero, the pool is
					// shut down while poolSyncRoot is still held.
					if (this.sessionOpened)
					{
						this.sessionOpened = false;
						lock (ExternalProcessJpegDecoder.poolSyncRoot)
						{
							SharedBuffer<byte[]> poolRequest = ExternalProcessJpegDecoder.poolRequestBuffer;
							if (poolRequest != null)
							{
								poolRequest.WriteBytes(ExternalProcessJpegDecoder.BuildCommand(ExternalProcessJpegDecoder.PoolCommand.RemoveSession, this.sessionId), Timeout);
							}
							SharedBuffer<byte[]> writer = this.sessionWriter;
							if (writer != null)
							{
								writer.Dispose();
								this.sessionWriter = null;
							}
							SharedBuffer<byte[]> reader = this.sessionReader;
							if (reader != null)
							{
								reader.Dispose();
								this.sessionReader = null;
							}
							ExternalProcessJpegDecoder.poolSessionCount--;
							if (ExternalProcessJpegDecoder.poolSessionCount == 0)
							{
								ExternalProcessJpegDecoder.ShutdownPool();
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.Error(ex, "7F829C07-667A-4222-9867-1FEE2E801C73");
		}
	}

	private readonly Guid sessionId = Guid.NewGuid();

	private static Guid poolId;

	private static Process poolProcess;

	private static int poolSessionCount;

	private bool sessionOpened;

	private const int SessionRequestSize = 2097152;

	private const int SessionResponseSize = 3145728;

	private static SharedBuffer<byte[]> poolRequestBuffer;

	private SharedBuffer<byte[]> sessionWriter;

	private SharedBuffer<byte[]> sessionReader;

	/// <summary>
	/// Shared by every buffer read and write and by WaitForExit, where it means 10000 milliseconds.
	/// </summary>
	private const int Timeout = 10000;

	private readonly object syncRoot = new object();

	private bool released;

	private static readonly object poolSyncRoot = new object();

	private enum PoolCommand
	{
		AddSession,
		RemoveSession,
		CloseProcess
	}
}
