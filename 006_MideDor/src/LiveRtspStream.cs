using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Для поточного онлайн просмотра сервер возвращает видеопоток в формате MPEG2 TS H.264 48 KHz.
/// </summary>
internal class LiveRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
	{
		public LiveRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
		}

		/// <summary>
		/// Adress, that will be used to get stream. 
		/// </summary>
		/// <returns></returns>
		protected override string GetMediaPath()
		{
			// Live path uses the zero-based channel and the numeric sub-stream type; channel 0
			// with stream type 1 gives /av0_1.
			int channelNum = ConnectionHelper.GetChannelNumberThatStartsFromZero(conParams);
			int subStreamNum = (int)subParams.StreamType;
			return string.Format("/av{0}_{1}", channelNum, subStreamNum);
		}
		
		protected override int GetTcpPort()
		{
			return 554;
		}
	}
