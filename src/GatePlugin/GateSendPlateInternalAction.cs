/*
 * Sends a recognized plate to a gate controller over TCP. Run takes the plate from the event,
 * connects to the address and port in GateSettings and, if region output is off, trims the region
 * suffix. It then encodes the text with LicensePlateEncoder in split or full form, writes the
 * packet and closes the connection. Exceptions of the four caught kinds are logged rather than
 * rethrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Gardalor;
using AutoVPRSPlugin;
using GatePlugin.Settings;

namespace GatePlugin
{
    [Serializable]
    [GardalorSerializable]
    [Guid("1A143497-146D-4FE9-B222-44EAC53486B7")]
    [Gardalor.Action_.ActionGUILocalizedName("Plugins.Integration.Gate.GatePlugin.ActionName")]
    [Gardalor.Action_.ActionTargetHost(Gardalor.Action_.ActionTarget.LocalHost)]
    [Gardalor.Action_.ActionNeedsEventArgument]
    public class GateSendPlateInternalAction : Gardalor.Action_.InternalAction
    {
        /// <summary>
        /// Starts with default settings; the GateSettings property setter replaces the whole
        /// object.
        /// </summary>
        private GateSettings gateSettings = new GateSettings();
    
        public override string Description { get; } = "";
        public override bool IsConfigurated { get; } = true;
        public override bool IsChannelIndependent { get; } = true;


        public GateSettings GateSettings
        {
            get { return gateSettings; }
            set { gateSettings = value; }
        }


        public override void Run(Gardalor.RealTimeFrameProviding.CoreEvent chEvent)
        {
            // The cast requires the event's raw payload to be a PlateRecognizedEvent.
            var eventArgs = (PlateRecognizedEvent)chEvent.RawEvent;
            var licencePlate = eventArgs.PlateText;

            var client = new TcpClient();

            try
            {
                // Connecting comes first, so when the controller is unreachable the
                // SocketException is logged and no encoding is attempted.
                client.Connect(IPAddress.Parse(gateSettings.ControllerAddress),
                    gateSettings.ControllerPort);

                if (!gateSettings.IsPlateRegionEnabled)
                {
                    licencePlate = RemoveRegionField(licencePlate, eventArgs.PlateTextFormat);
                }

                byte[] data;
                // IsGateIpWebUsed selects the split form, limited to 9 symbols, over the full
                // form, limited to 10.
                data = gateSettings.IsGateIpWebUsed
                    ? LicensePlateEncoder.EncodeSplitPlate(licencePlate, eventArgs.Direction)
                    : LicensePlateEncoder.EncodeFullPlate(licencePlate, eventArgs.Direction);

                using (var stream = client.GetStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (SocketException e)
            {
                LogHelper.LogException(e, 
                    $"Could not connect to Gate controller at address {gateSettings.ControllerAddress}, port {gateSettings.ControllerPort}.");
            }
            catch (ArgumentException e)
            {
                // Also reached by the encoders' length limits and by Substring in
                // RemoveRegionField when the plate is shorter than the region length, since
                // ArgumentOutOfRangeException derives from ArgumentException.
                LogHelper.LogException(e, $"Could not encode a license plate {licencePlate}.");
            }
            catch (InvalidOperationException e)
            {
                // GetStream throws this when the client is not connected.
                LogHelper.LogException(e, 
                    $"A connection to Gate controller is lost. Address {gateSettings.ControllerAddress}, port {gateSettings.ControllerPort}.");
            }
            catch (System.IO.IOException e)
            {
                LogHelper.LogException(e, 
                    $"Could not send a license plate to Gate controller at address {gateSettings.ControllerAddress}, port {gateSettings.ControllerPort}.");
            }
            finally
            {
                // Runs on every path, releasing the socket whether or not sending succeeded.
                client.Dispose();
            }
        }

        /// <summary>
        /// Cuts the region off the end of the text. The listed formats fix its length at 2 or 3
        /// characters, any other format takes it from GetVitPlateRegionLength, and a length of 0
        /// returns the text unchanged.
        /// </summary>
        private string RemoveRegionField(string plateText, string plateTextFormat)
        {
            int regioLen;
            switch (plateTextFormat)
            {
                case "RU_N01_a000aa00":
                case "RU_N04_aa000a00":
                case "RU_N05_aa000000":
                case "RU_N06_aa00000":
                case "RU_N07_000aD055":
                case "RU_N08_000D00055":
                case "RU_N09_a000055":
                case "RU_N10_0000aa55":
                case "RU_N11_0000_aa00":
                case "RU_N13_0000_aa00":
                case "RU_N14_000a00000":
                    regioLen = 2;
                    break;
                case "RU_N02_a000aa100":
                case "RU_N03_a000aa700":
                case "RU_N12_aa0000100":
                    regioLen = 3;
                    break;
                default:
                    regioLen = GetVitPlateRegionLength(plateTextFormat);
                    break;
            }
            return plateText.Substring(0, plateText.Length - regioLen);
        }

        private int GetVitPlateRegionLength(string plateTextFormat)
        {
            // The region length is the count of characters after the last '|'; for example, a
            // 6-character format with '|' at index 2 gives 6 - 2 - 1 = 3, and a format with no '|'
            // gives 0.
            int splitterIndex = plateTextFormat.LastIndexOf('|');
            return splitterIndex == -1
                ? 0
                : plateTextFormat.Length - splitterIndex - 1;
        }
    }
}
