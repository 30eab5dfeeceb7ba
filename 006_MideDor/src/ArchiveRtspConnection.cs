/*
 * RTSP play request for archive playback that hands the time range and scale to its base and keeps
 * read errors from escaping.
 */
using System;

using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using RtspRequestBase = RtspPlayRequest;

internal class ArchiveRtspConnection : RtspRequestBase
{
	public ArchiveRtspConnection(ArchiveStreamSettings settings, Gardalor.ITcpClientFactory tcpClientFactory, DateTime startTime, DateTime endTime, string scale)
        : base(settings, tcpClientFactory, startTime, endTime, scale, null, null)
	{
	}

    /// <summary>
    /// Returns null when there is no client or stream, or when reading throws; the exception is
    /// logged, not rethrown, so callers must treat null as a failed exchange.
    /// </summary>
    protected override string ReceiveResponse(int seqNum, RtspCommandType command)
	{
		try
		{
            if (tcpClient?.GetStream() != null)
			{
                string response = ReadResponse(tcpClient.GetStream(), HeaderTerminator, seqNum, command, true);
				return response;
			}
		}
		catch (Exception ex)
		{
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
		}
		return null;
	}
}
