/*
 * Enumerations for the Orion protocol: message opcodes, parameter value types, and camera or
 * client event codes.
 */
using Gardalor.OrionCOMPacket.Encoder;
using System.Security.Cryptography;
using Gardalor.OrionCOMBridge;
using Gardalor.OrionCOMPacket.Decoder;

namespace Gardalor.OrionCOMPacket {
    public enum OrionOpcode
    {
        ClientEvent = 0,
        ClientInfoQuery = 1,
        CmdExecConfirm = 2,
        ClientInfoResponse = 3,
        MonitorCmd = 4,
        CameraCmd = 5,
        /// <summary>
        /// Values are explicit and skip 6, 8 and 9, so renumbering would change the codes that
        /// these names map to.
        /// </summary>
        CmdExecError = 7,
        ServerIsClosing = 10,
        ClientIsClosing = 11,
        CameraStateQuery = 12,
        CameraStateResponse = 13
    }

    public enum OrionParamType
    {
        /// <summary>
        /// No explicit values, so declaration order fixes the numbers: cInt is 0 and cShortStr is
        /// 4.
        /// </summary>
        cInt,
        cFloat,
        cLongInt,
        cDateTime,
        cShortStr
    }

    public enum OrionCameraEvent
    {
        OnCameraConnected = 1200,
        OnCameraDisconnected = 1201,
        OnMDetectorAlarmBegin = 1202,
        OnMDetectorAlarmEnd = 1203,
        EnableMDetector = 1204,
        DisableMDetector = 1205,
        OnCameraRecordBegin = 1206,
        OnCameraRecordEnd = 1207,
        OnCameraConnectionLost = 1217,
        OnPTZCommand = 1220,
        OnShowMonitor = 1230,
        OnHideMonitor = 1231,

        /// <summary>
        /// Client events start at 1250, apart from the camera codes, which run from 1200 to 1231.
        /// </summary>
        OnClientConnected = 1250,
        OnClientDisconnected = 1251,
    }
}
