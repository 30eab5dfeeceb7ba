/*
 * Defines the serializable payloads for asking about stream statistics over web sockets. A command
 * carries parameters holding a list of camera ids, and a result carries per-camera statistics.
 * Each class is marked version 1 and names the single property to serialize. JSON names come from
 * JsonProperty where it is given.
 */
using Gardalor.ClientServer.Dto;
using Gardalor.ClientServer.WebSockets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gardalor.Network.WebSockets.Dto
{
	[Serializable]
	[GardalorSerializable(Version = 1, PropertiesToSerialize = new[]
	{
			nameof(Parameters)
		})]
	public class GetStreamsStatisticsCommand : BaseClientCommand
	{
		public GetStreamsStatisticsCommand(GetStreamStatisticsParameters parameters)
		{
			Parameters = parameters;
		}

		[JsonProperty("parameters")]
		public GetStreamStatisticsParameters Parameters
		{
			get;
		}
	}

	[Serializable]
	[GardalorSerializable(Version = 1, PropertiesToSerialize = new[]
	{
			nameof(CamerasStatistics)
		})]
	public class StreamsStatisticsResult
	{
		public StreamsStatisticsResult(IEnumerable<CameraStatisticsDto> camerasStatistics)
		{
			CamerasStatistics = camerasStatistics;
		}

		// With no JsonProperty here, Newtonsoft uses the property name as written.
		public IEnumerable<CameraStatisticsDto> CamerasStatistics
		{
			get;
		}
	}

	[Serializable]
	[GardalorSerializable(Version = 1, PropertiesToSerialize = new[]
	{
			nameof(CamerasIds)
		})]
	public class GetStreamStatisticsParameters
	{
		public GetStreamStatisticsParameters(List<Guid> camerasIds)
		{
			// The caller's list reference is stored, so later changes to that list show through
			// CamerasIds.
			CamerasIds = camerasIds;
		}

		[JsonProperty("camerasIds")]
		public List<Guid> CamerasIds
		{
			get;
		}
	}
}
