/*
 * Psia_AlarmSubStream with ProtocolPrefix overridden to return /ISAPI; everything else is
 * inherited unchanged.
 */
using Gardalor.RealTimeFrameProviding;
using Basic;
using MideDor.DevCon.PSIA.IO;

namespace MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms
{
	internal class IsapiAlarmSubstream : Psia_AlarmSubStream
	{
		public IsapiAlarmSubstream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
		{
		}

		public override string ProtocolPrefix
		{
			get
			{
				return "/ISAPI";
			}
		}
	}
}
