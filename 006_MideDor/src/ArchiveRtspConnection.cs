using System;

using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;

internal class ArchiveRtspConnection : RtspRequestBase
{
	public ArchiveRtspConnection(ArchiveStreamSettings settings, Gardalor.ITcpClientFactory tcpClientFactory, DateTime startTime, DateTime endTime, string scale)
        : base(settings, tcpClientFactory, startTime, endTime, scale, null, null)
	{
	}

    protected override string ReceiveResponse(int seqNum, RtspCommandType command)
	{
		try
		{
            if (TcpClient?.GetStream() != null)
			{
                string response = RtspRequest.ReadResponse(TcpClient.GetStream(), ConnectionSettings, seqNum, command, true);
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
