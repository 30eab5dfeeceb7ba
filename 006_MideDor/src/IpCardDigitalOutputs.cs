/*
 * Switches a device's digital output by posting a short body to a CGI endpoint with a login and
 * session cookie. Reinitialization fetches the session id, and every later SetOutput request sends
 * that id.
 */
using Gardalor.RealTimeFrameProviding;
using System.Net;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Basic.Exceptions;
using PostBody = WebRequestData;

public class IpCardDigitalOutputs : DigitalOutputsControllerBase
{
    private string sessionId;

    private readonly ConnectionParameters _connectionParameters;

    private readonly SurveonCameraClient cameraClient;

    private readonly CgiWebClient requestSender = new CgiWebClient(false);

    public IpCardDigitalOutputs(ConnectionParameters conParams) : base(conParams)
    {
        _connectionParameters = conParams;
        cameraClient = new SurveonCameraClient(conParams);
    }

    public override void Reinitialization()
    {
        // The session id is stored before the base call runs. Until this method first runs,
        // sessionId is null, and interpolating it gives an empty cookie value.
        sessionId = cameraClient.GetSessionId();
        base.Reinitialization();
    }

    public override void SetOutput(int outputIndex, int state)
    {
        RequestSettings obj = new RequestSettings(ConParams, "/cgi-bin/liveview/changeLiveDO.cgi");
        obj.SetCookie($"loginUser={_connectionParameters.Login}; sessionId={sessionId}");
        RequestSettings request = obj;
        // The body carries state plus one, so state 0 sends type=1 and state 1 sends type=2.
        PostBody data = new PostBody($"type={state + 1}");
        WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);
        requestSender.Send(webRequest, data);
    }
}
