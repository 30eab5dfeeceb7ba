/*
 * Serializable DTOs that nest people-counter settings under analytics settings in a camera's
 * client view.
 */
using System;
using ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting;

namespace ConfigStorage.Rest.Api.Dto
{
	[Serializable]
	class RestAnalyticsSettings
	{
		public RestPeopleCounterSettings PeopleCounterSettings { get; set; }
	}

	[Serializable]
	class RestClientCamera
	{
		public RestAnalyticsSettings AnalyticsSettings { get; set; }

	}
}
