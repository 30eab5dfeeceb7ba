/*
 * Reads values out of incoming messages into out parameters: a ConnectionInfo for a register,
 * strings for system-extension content, and numbers for call-invite content. Each lookup takes the
 * first matching element, and any failure, such as a missing element, becomes a ParsingException
 * carrying the original.
 */
using System.Linq;
using System.Xml.Linq;
using System;
using Basic.Exceptions;

class TrueIpMessageParser
{
    #region Metodos Publico
    public void ParseRegister(Ti6000Message requestData, out ConnectionInfo resMsgData)
    {
        // The out parameter is written through to the caller, so the caller's variable is null if
        // parsing throws.
        resMsgData = null;

        try
        {
            var contentMsg = requestData.Content;
            string idStr = contentMsg.Descendants("device-id").First().Value;
            string hostStr = contentMsg.Descendants("ip-address").First().Value;

            // Address and port come from the transport fields of the request; the ip-address text
            // from the XML is passed as the third argument.
            resMsgData = new ConnectionInfo(requestData.RequestHost,
                                            requestData.RequestPort,
                                            hostStr,
                idStr,
                requestData.RequestSessionId);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error PARSING REGISTER", ex);
        }
    }

    public void ParseContentsMessageSystemExtension(Ti6000Message requestData, out string DeviceId, out string Host, out string displayName)
    {
        DeviceId = null;
        Host = null;
        displayName = null;
        try
        {
            var contentMsg = requestData.Content;

            //---INTERNAL CONTENT
            DeviceId = contentMsg.Descendants("to").Elements("device-id").First().Value;
            Host = contentMsg.Descendants("to").Elements("host").First().Value;
            // Not limited to the to node, so the first display-name anywhere in the document wins.
            displayName = contentMsg.Descendants("display-name").First().Value;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error PARSING SYSTEM.EXTENSION", ex);
        }
    }

    public void ParseContentsMessageCallInvite(Ti6000Message requestData, out UInt32 CallIdNum, out Int32 AudioLocalPort, out Int32 AudioRemotePort, out Int32 VideoPort, out UInt32 CallPahId)
    {
        try
        {
            // CallIdNum and CallPahId come from message header fields, not from the XML.
            CallIdNum = requestData.RequestBaseId;
            var contentMsg = requestData.Content;

            //---VIDEO PORT
            string videoPortString = contentMsg.Descendants("audio-send").Elements("bitrate").First().Value;
            // VideoPort is taken from the audio-send bitrate element, and the two values below
            // come from audio-receive bitrate and port.
            VideoPort = NumberParser.ParseInt(videoPortString, 0);

            //---AUDIO PORTAL
            string audioPortString = contentMsg.Descendants("audio-receive").Elements("bitrate").First().Value;
            AudioRemotePort = NumberParser.ParseInt(audioPortString, 0);

            //---PORT
            string portString = contentMsg.Descendants("audio-receive").Elements("port").First().Value;
            AudioLocalPort = NumberParser.ParseInt(portString, 0);

            //---CALLPATH
            CallPahId = requestData.RequestSeqNumber;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Call.Invite request parsing error", ex);
        }
    }
    #endregion
}
