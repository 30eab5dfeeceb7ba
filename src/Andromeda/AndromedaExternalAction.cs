namespace Andromeda
{
    using System;
    using System.Linq;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Text;
    using Gardalor.Action_;
    using Gardalor.RealTimeFrameProviding;

    /// <summary>
    /// Represents an external action.
    /// </summary>
    [Serializable]
    [Guid("CEF36C0F-7C52-4300-A922-C7590269D5B4")]
    [GardalorSerializable]
    [ActionGUILocalizedName("Plugins.Andromeda.Name")]
    [ActionTargetHost(ActionTarget.CurrentComputer)]
    internal class AndromedaExternalAction : ExternalAction
    {
        /// <summary>
        /// Settings.
        /// </summary>
        AndromedaSettings _settings = new AndromedaSettings();

        /// <summary>
        /// Gets or sets action settings.
        /// </summary>
        public AndromedaSettings Settings
        {
            get
            {
                return this._settings;
            }

            set
            {
                this._settings = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether action is configured.
        /// </summary>
        public override bool IsConfigurated
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets action description.
        /// </summary>
        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Run action.
        /// </summary>
        /// <param name="rawEvent">Detected event.</param>
        public override void Run(RawEvent rawEvent)
        {


            string accountCode = this._settings.AccountCodes.ToString().PadLeft(4, '0');
            string groupnumber = this._settings.GroupNumber.ToString().PadLeft(2, '0');
            string zoneNumber = this._settings.ZoneCodes.ToString().PadLeft(3, '0');
            string string1 = string.Format("5011 18{0}E{1}{2}{3}", accountCode, this._settings.EventCode, groupnumber, zoneNumber);
            if (this._settings.IsDateTimeEnabled)
            {
                string1 = string1 + DateTime.Now.ToLocalTime().ToString(@"HH:mm:ss-dd\/MM");
            }

            string ipAdress = this._settings.ServerAddress;
            int port = this._settings.Port;

            using (TcpClient tcpclnt = new TcpClient(ipAdress, port))
            {
                using (NetworkStream stream = tcpclnt.GetStream())
                {
                    byte[] bytes = (from x in Encoding.UTF8.GetBytes(string1) select x).Concat(new byte[] { 20 }).ToArray();

                    // Send the message to the connected TcpServer.
                    stream.Write(bytes, 0, bytes.Length);

                    // Receive the TcpServer.response.

                    // Buffer to store the response bytes.
                    byte[] data = new Byte[256];

                    stream.Read(data, 0, data.Length);

                    stream.Flush();
                    stream.Close();
                }

                tcpclnt.Close();
            }
        }
    }
}
