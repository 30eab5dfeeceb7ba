/*
 * Drives a camera's alarm outputs by posting a form to the device's WEB_setAlarmIOParam page over
 * HTTP. Reinitialization and SetOutput build the same form body, which carries a Basic auth token
 * computed from Credential. They differ only in the output id and signal values they send.
 * Reinitialization fixes both values at 1 and then marks impulse mode as supported in
 * Capabilities.
 */
using Basic.Utils.Network;

    // Управление выходами тревоги камеры
    public class AlarmOutputController : DigitalOutputsControllerBase
    {
        public AlarmOutputController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams) { }
        
        public override void Reinitialization()
        {
            // Включить режим "импульсный выход" на 1-м выходе тревоги
            string strParams = string.Format("AlarmInId=1&AlarmOutId={0}&AlarmOutValidSignal={1}&AlarmMode=1&Frequency=0&AlarmTime=0&ID={2}%3D&B1=+++OK++",
                1,
                1,
                AuthenticationHelper.ComputeBasicAuthToken(
                    Credential.UserName,
                    Credential.Password));

            HttpDeviceHelper.PostFormText(Credential, string.Format("http://{0}/goform/WEB_setAlarmIOParam?lg=1", Address), strParams, System.Text.Encoding.ASCII);

            // This is reached only after the post returns, so if PostFormText throws, the
            // capability flag keeps its previous value.
            Capabilities.ImpulseModeSupports = true;
        }

        public override void SetOutput(int nOutputNumber, int nOutputStatus)
        {
            string strParams = string.Format("AlarmInId=1&AlarmOutId={0}&AlarmOutValidSignal={1}&AlarmMode=1&Frequency=0&AlarmTime=0&ID={2}%3D&B1=+++OK++",
                ToDeviceOutputNumber(nOutputNumber),
                ToDeviceOutputSignal(nOutputStatus),
                AuthenticationHelper.ComputeBasicAuthToken(
                    Credential.UserName,
                    Credential.Password));

            HttpDeviceHelper.PostFormText(Credential, string.Format("http://{0}/goform/WEB_setAlarmIOParam?lg=1", Address), strParams, System.Text.Encoding.ASCII);
        }


        /// <summary>
        /// Caller numbers are shifted up by one for the device, so output 0 is sent as
        /// AlarmOutId=1.
        /// </summary>
        private int ToDeviceOutputNumber(int a)
        {
            return (a + 1);
        }

        /// <summary>
        /// The status is shifted the same way: status 0 is sent as AlarmOutValidSignal=1 and status
        /// 1 as 2.
        /// </summary>
        private int ToDeviceOutputSignal(int a)
        {
            return (a + 1);
        }


    }
