/*
 * A PsiaCgiHelper that reports /ISAPI as its ProtocolPrefix whatever the connection parameters
 * are.
 */
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;

internal class IsapiPrefixedHelper : PsiaCgiHelper
{
	public IsapiPrefixedHelper(ConnectionParameters conParams) : base(conParams)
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
