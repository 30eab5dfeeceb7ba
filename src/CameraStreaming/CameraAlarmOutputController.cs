/*
 * Drives a camera's alarm output through its web form interface. SetOutput first calls Login,
 * which posts the configured credentials and reads a numeric session id from the returned page.
 * SetOutput then posts the alarm-out request, which carries that id in both the body and the
 * Referer, and accepts only one exact reply. Every SetOutput call repeats the login, and both
 * requests go through the same CgiWebClient instance.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using StreamHelpers;

namespace CameraStreaming
{
    internal class CameraAlarmOutputController : DigitalOutputsControllerBase
    {
        #region Private Fields

        /// <summary>
        /// Login and SetOutput both send their requests through this one client instance.
        /// </summary>
        private readonly CgiWebClient httpSession = new CgiWebClient();

        #endregion Private Fields

        #region Public Constructors

        public CameraAlarmOutputController(ConnectionParameters connectionParameters) : base(connectionParameters)
        {
            ConParams = connectionParameters;
            // The device is reported as unable to return current output states, so setting an
            // output is the only operation this controller implements.
            Capabilities.OutputsStatesRequestSupported = false;
        }

        #endregion Public Constructors

        #region Public Methods

        public override void SetOutput(int outputIndex, int level)
        {
            var sessionId = Login();
            // An id of 0 is refused here, so the alarm request below is only ever sent with a
            // non-zero session id.
            if (sessionId == 0)
            {
                throw new DigitalOutputsControllerException($"The session identifier is zero: {sessionId}");
            }
            //Очередность идентификатора имеет место быть только в устройстве. Даже реальный - не совпадает с порядковым в xml.
            int outputId = outputIndex + 1;
            const string url = "/asppage/common/Ajax_getAlarm_Request.asp";

            // The level is sent unchanged as AlarmOutFlag, and the zero-based index becomes the
            // device's one-based id: outputIndex 2 goes out as AlarmOutId=3. The device type is
            // fixed at 1.
            var body =
                $"AlarmOutFlag={level}" +
                $"&AlarmOutId={outputId}" +
                $"&AlarmOutDeviceType={1}" +
                $"&ID={sessionId}";

            RequestSettings alarmRequest = new RequestSettings(ConParams, url);

            alarmRequest.ContentType = "application/x-www-form-urlencoded;charset=utf-8";

            // The Referer points at the device's alarm parameter page for the same output id and
            // session id.
            alarmRequest.Referer = $"{ConParams.Address}" +
                                                      $"/asppage/common/alarmIOparam.asp?alarminid={1}&alarmoutid={outputId}&ret={1}&ID={sessionId}";

            var request = WebRequestFactory.CreatePostRequest(alarmRequest);

            WebRequestData requestBody = new WebRequestData(body);

            string response = httpSession.DownloadString(request, requestBody, null, null);

            // Success requires an exact, case-insensitive match on nRet=0. Any other body, even
            // with trailing whitespace, raises an exception that carries the raw reply.
            if (!response.Equals("nRet=0", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new DigitalOutputsControllerException($"Invalid response from the camera: {response}");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Credentials are URL-encoded so that characters such as &amp; or = in a login or password
        /// cannot split the form fields.
        /// </summary>
        private int Login()
        {
            const string loginUrl = "/goform/WEB_UsrLoginProc";

            string body =
                $"LanguageParam={1}"+
                $"&UserName={WebUtility.UrlEncode(ConParams.Login)}&Password={WebUtility.UrlEncode(ConParams.Password)}&B1={"Login"}&languageType={1}";

            RequestSettings loginRequest = new RequestSettings(ConParams, loginUrl);
            loginRequest.ContentType = "application/x-www-form-urlencoded";
            loginRequest.Referer = $"{ConParams.Address}/asppage/common/login.asp?id={1}&ret={1}";

            WebRequest request = WebRequestFactory.CreatePostRequest(loginRequest);

            WebRequestData requestBody = new WebRequestData(body);
            string response = httpSession.DownloadString(request, requestBody, null, null);

            // The session ID is read from the vID = "…" assignment in the login page. If nothing
            // matches, the group is empty and Convert.ToInt32 returns 0, which SetOutput then
            // rejects.
            var sessionIdRegex = new Regex("vID = \"(?<id>\\d*)\"");
            return Convert.ToInt32(sessionIdRegex.Match(response).Groups["id"].Value);
        }

        #endregion Private Methods
    }
}
