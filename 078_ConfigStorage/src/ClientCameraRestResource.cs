using System;
using System.Linq;
using Gardalor.Config;
using Gardalor.Rest;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Api.Dto;
using ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting;

/// <summary>
/// Информация о видео камере для отображения на клиентах.
/// </summary>
internal class ClientCameraRestResource : RestResource
{
	readonly Guid _cameraId;
	private readonly ICommonConfigReader _provider;

	/// <summary>
	/// Возвращает новый ресурс информации о камере для отображения на клиентах.
	/// </summary>
	/// <param name="cameraId"></param>
	/// <param name="provider"></param>
	public ClientCameraRestResource(Guid cameraId, ICommonConfigReader provider)
	{
		_cameraId = cameraId;
		_provider = provider;
	}

	/// <inheritdoc />
	public override object Get()
	{
		var config = _provider.GetCommonConfig();
		var secChannel = config.ChannelsConfig.GetChannel(_cameraId);
		// An unknown camera is reported as 404 before the rights check, so a missing channel never
		// yields 403.
		if (secChannel == null) throw new RestNotFoundException();
		// Access is granted only when the camera id is listed in the user's available cameras; an
		// empty list forbids every camera.
		var hasPermission = UserInfo.Rights.AvailableCameras.Any(x => x == _cameraId);
		if (!hasPermission) throw new RestForbiddenException();

		// Only people-counting settings are mapped; the rest of the channel config never reaches
		// the client.
		var piMapper = new PeopleCounterSettingsConverter();
		var peopleCounterSettings = piMapper.ToRestPeopleCounterSettings(secChannel);

		var analyticsSettings = new RestAnalyticsSettings()
		{
			PeopleCounterSettings = peopleCounterSettings,
		};
		var restClientCamera = new RestClientCamera()
		{
			AnalyticsSettings = analyticsSettings,
		};
		return restClientCamera;
	}
}
