/*
 * Chooses which PSIA channel a stream provider connects to. InitializeResolver builds and loads a
 * PsiaClient through the overridable GetPSIADev. ResolveStreamUrl picks the first listed channel
 * for primary streams or the second for additional ones, and returns its URI suffix if CheckPSIA
 * accepts it. StreamNumber then reports that channel's zoneExpanded value.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Diagnostic.Logging;

public class SubStreamSelector : StreamProviderBase
{
	protected PsiaClient EndpointResolver;
	protected ChannelInfo SelectedStream;

	public SubStreamSelector(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override int StreamNumber()
	{
		return SelectedStream.zoneExpanded;
	}

	/// <summary>
	///  Конструирует uri подключения к каналу потока данных. 
	/// </summary>
	protected override string ResolveStreamUrl()
	{
		if (subParams.StreamType == StreamTypes.Primary)
		{
			// Other stream types, and an empty list, leave SelectedStream as it was before this
			// call.
			if (EndpointResolver.psiaCHList.Count > 0) SelectedStream = EndpointResolver.psiaCHList[0];
		}
		else if (subParams.StreamType == StreamTypes.Additional)
		{
			if (EndpointResolver.psiaCHList.Count > 1) SelectedStream = EndpointResolver.psiaCHList[1];
			else
			{
				return null;
			}
		}

		if (EndpointResolver.CheckPSIA(SelectedStream)) return SelectedStream.pSIAURISuffix;

		return null;
	}

	protected override bool InitializeResolver()
	{
		EndpointResolver = GetPSIADev();

		// A failed load returns false before the base resolver is initialized.
		if (!EndpointResolver.InitPSIAData()) return false;

		return base.InitializeResolver();
	}

	protected virtual PsiaClient GetPSIADev()
	{
		return new PsiaClient(conParams);
	}

	protected override void ReleaseResolver()
	{
		if (EndpointResolver != null)
		{
			EndpointResolver.Clear();
			EndpointResolver = null;
		}

		base.ReleaseResolver();
	}
}
