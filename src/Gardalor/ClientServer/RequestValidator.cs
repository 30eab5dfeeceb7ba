using System;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Checks a client's request against the user's rights (the channels' forbidden groups, the group's rights) before
	/// its processor runs: a Validate* method returns the error to answer with, or null when the request may go on.
	/// </summary>
	public interface RequestValidator
	{
		Exception ValidateProxyRequest(ProxyRequest request, ClientConnection clientData);

		Exception ValidateChannelCommandRequest(AuthInfo authInfo, ChannelCommand channelCommand, ClientConnection clientData);

		Exception ValidateProxyServerLiveStreamedRequest(ProxyServerStreamedRequest request, ClientConnection clientData);

		Exception ValidateDeviceArchiveFramesRequest(ProxyDeviceArchiveFramesRequest request, ClientConnection clientData);

		Exception ValidateDeviceArchiveFragmentsRequest(ProxyDeviceArchiveFragmentsRequest request, ClientConnection clientData);

		Exception ValidateCommonArchiveRequest(ServerRequest request, ClientConnection clientData);

		Exception ValidateInteractiveSearchRequest(InteractiveSearchRequest request, ClientConnection clientData);

		Exception ValidateConfigRequest(ServerRequest request, ClientConnection clientData);

		Exception ValidateGroupTrackingStartRequest(CrossCameraTrackingStartRequest request, ClientConnection clientData);

		Exception ValidateGroupTrackingProcessStepRequest(CrossCameraTrackingProcessStepRequest request, ClientConnection clientData);

		bool CanReceiveSound(ServerRequest request, ClientConnection clientData);

		bool CanGetRtVideo(User user, Guid channelId, ClientConnection clientData);

		bool CanGetArchiveVideo(UserGroup group, Guid channelId, ClientConnection clientData);
	}
}
