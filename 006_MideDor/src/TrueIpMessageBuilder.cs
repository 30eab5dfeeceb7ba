/*
 * Fills XML templates loaded from embedded resources with the server and device endpoint details,
 * then hands the result to Ti6000Message objects. LoadTemplates must run before any Build or
 * Create method, because each one looks up a template by file name in the dictionary it fills.
 * SetParties must also run first for every method that reads the endpoints. Build methods write
 * into a message the caller supplies, most of them through PopulateKeepAliveMessage, while Create
 * methods return a new message addressed to the server endpoint. Any failure inside a Build or
 * Create method is rethrown as ParsingException, with the original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Basic.Exceptions;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;

class TrueIpMessageBuilder
{
    #region Atributos
    /// <summary>
    /// Server-side endpoint. Its Address and Port are the destination of every created request, and
    /// its AuthToken, DeviceName, Channel and DateCode fill from or to nodes depending on the
    /// template.
    /// </summary>
    private ConnectionInfo myServerInfo;
    /// <summary>
    /// Device-side endpoint. Besides supplying XML values, it holds the call and control sequence
    /// counters that the Create methods read and advance.
    /// </summary>
    private DeviceEndpoint myDeviceInfo;
    /// <summary>
    /// Template file name to raw XML text. It is null until LoadTemplates runs, so an earlier Build
    /// or Create call fails with a NullReferenceException that its catch turns into
    /// ParsingException; a missing key fails the same way with KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> MessageBuilder;
    #endregion

    #region Metodos Publicos: Constructor
    public void LoadTemplates()
    {
        // Replaces the whole dictionary. Later lookups use bare file names such as
        // TI_6000WD_RegisterResponse.xml, so the loaded dictionary must be keyed that way.
        MessageBuilder = ResourceLoader.LoadXmlResources("MideDor.DevCon.TrueIP.TI6000WD.XmlResponseTemplates", typeof(TrueIpMessageBuilder));
    }

    /// <summary>
    /// Parameter order is device first, then server, the reverse of the field order above.
    /// </summary>
    public void SetParties(DeviceEndpoint dI, ConnectionInfo sI)
    {
        myServerInfo = sI;
        myDeviceInfo = dI;
    }

    public void BuildRegisterResponse(Ti6000Message h, Ti6000Message dest_UnitInfo)
    {
        try
        {
            // Parsing the cached string on each call yields a fresh document, so the edits below
            // never change the stored template text.
            var regResp = XDocument.Parse(MessageBuilder["TI_6000WD_RegisterResponse.xml"]);

            // Echoes the requester's host and port back. First throws InvalidOperationException if
            // the template lacks the element, and the catch turns that into ParsingException.
            regResp.Descendants("ip-address").First().Value = h.RequestHost.ToString();
            regResp.Descendants("port").First().Value = h.RequestPort.ToString(CultureInfo.InvariantCulture);

            PopulateKeepAliveMessage(2, h, regResp, TI_6000WD_ActionMagicId.Other, dest_UnitInfo);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating REGISTER response", ex);
        }

    }

    public void BuildKeepAliveMessage(Ti6000Message h, Ti6000Message dest_UnitInfo)
    {
        try
        {
            // Passes null content with the KeepAlive type: a keep-alive carries no XML body,
            // unlike the content responses that pass a filled template.
            dest_UnitInfo.PopulateWithValuesFromRequest(TI_6000WD_MessageType.KeepAlive, h, null);

            // Set after PopulateWithValuesFromRequest so these two values override whatever that
            // call copied from h.
            dest_UnitInfo.RequestActionMagicId2 = 4;
            dest_UnitInfo.RequestActionMagicId = TI_6000WD_ActionMagicId.Other;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating a message register.keepalive messages", ex);
        }
    }

    public void BuildSystemExtensionResponse(Ti6000Message h, Ti6000Message dest_UnitInfo)
    {
        try
        {
            // Each Descendants/Elements/First chain fills only the first match, so a template with
            // several from, to or agent nodes gets only its first one filled.
            var sysResp = XDocument.Parse(MessageBuilder["TI_6000WD_SystemResponse.xml"]);

            //---FROM
            sysResp.Descendants("from").Elements("device-id").First().Value = myServerInfo.AuthToken;
            sysResp.Descendants("from").Elements("host").First().Value = myServerInfo.DeviceName;
            sysResp.Descendants("from").Elements("end-type").First().Value = myServerInfo.Channel;

            //---TO
            sysResp.Descendants("to").Elements("device-id").First().Value = myDeviceInfo.Device_Id;
            sysResp.Descendants("to").Elements("host").First().Value = myDeviceInfo.DeviceName;
            sysResp.Descendants("to").Elements("end-type").First().Value = myDeviceInfo.TerminalType;

            //---AGENT
            sysResp.Descendants("agent").Elements("end-type").First().Value = myDeviceInfo.EndType;
            // A fixed literal, not an endpoint field; CallPopulateNodes and
            // CreateControlUnlockMessage write the same literal.
            sysResp.Descendants("agent").Elements("device-id").First().Value = "330103018000010254";
            sysResp.Descendants("agent").Elements("ip-address").First().Value = myDeviceInfo.DeviceName;
            sysResp.Descendants("agent").Elements("tel-num").First().Value = myServerInfo.DateCode;

            PopulateKeepAliveMessage(12, h, sysResp, TI_6000WD_ActionMagicId.Other, dest_UnitInfo);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error creating System.Extension response", ex);
        }

    }

    public void BuildCallInviteResponse(Ti6000Message h, CallParameters callParams, Ti6000Message dest_UnitInfo)
    {
        try
        {
            var callInvResp = XDocument.Parse(MessageBuilder["TI_6000WD_CallInviteResponse.xml"]);
            // CallPopulateNodes fills call-id, from and to first; only the audio endpoints below
            // are specific to the invite.
            CallPopulateNodes(callInvResp);

            // The send side gets the device address and the receive side gets the server address;
            // both ports come from callParams.
            callInvResp.Descendants("audio-send").Elements("ip-address").First().Value =
                myDeviceInfo.Address.ToString();
            callInvResp.Descendants("audio-send").Elements("port")
                       .First()
                       .Value = callParams.AudioSendPort.ToString(CultureInfo.InvariantCulture);

            callInvResp.Descendants("audio-receive").Elements("ip-address").First().Value =
                myServerInfo.Address.ToString();
            callInvResp.Descendants("audio-receive").Elements("port")
                       .First()
                       .Value = callParams.AudioReceivePort.ToString(CultureInfo.InvariantCulture);

            // The only response built with InviteResponse as action id; the others here pass
            // Other.
            PopulateKeepAliveMessage(2, h, callInvResp, TI_6000WD_ActionMagicId.InviteResponse, dest_UnitInfo);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error Calling Call.invite", ex);
        }
    }
    public void BuildCallUnknownResponse(Ti6000Message h, Ti6000Message dest_UnitInfo)
    {
        try
        {
            var unkData = XDocument.Parse(MessageBuilder["TI_6000WD_CallUnknownResponse.xml"]);

            CallPopulateNodes(unkData);

            this.PopulateKeepAliveMessage(13, h, unkData, TI_6000WD_ActionMagicId.Other, dest_UnitInfo);
            // Assigned after PopulateKeepAliveMessage, so the reply carries 0 instead of any
            // sequence number copied from h.
            dest_UnitInfo.RequestSeqNumber = 0;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating call.keepalive messages", ex);
        }
    }
    #endregion

    #region Metodos Publicos para construir una Solicitud
    public Ti6000Message CreateCallHangUpMessage()
    {
        try
        {
            var hangC = XDocument.Parse(MessageBuilder["TI_6000WD_CallHangUpResponse.xml"]);

            CallPopulateNodes(hangC);

            // The header bytes come from BodyEncoder; SetContent pairs them with the server
            // address, port and filled document.
            byte[] header = BodyEncoder.EncodeCallHangUp();
            var requesticita = new Ti6000Message();
            requesticita.SetContent(myServerInfo.Address, myServerInfo.Port, header, hangC);
            requesticita.RequestBaseId = myServerInfo.SessionId;
            requesticita.RequestCorrelationId = myDeviceInfo.SessionId;
            // Reads CurrentSeqNumber without advancing it, unlike CreateCallByeMessage, so
            // repeated hang-ups share one number.
            requesticita.RequestSeqNumber = myDeviceInfo.CurrentSeqNumber;
            requesticita.RequestActionMagicId = TI_6000WD_ActionMagicId.HangUp;
            requesticita.RequestActionMagicId2 = 2;
            return requesticita;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating a message Call.hangup", ex);
        }
    }
    public Ti6000Message CreateCallByeMessage()
    {
        try
        {
            var byeD = XDocument.Parse(MessageBuilder["TI_6000WD_CallByeRequest.xml"]);

            //---CHANGE THE VALUES IN THE XML
            CallPopulateNodes(byeD);

            byte[] header = BodyEncoder.EncodeCallBye();
            var requesticita = new Ti6000Message();
            requesticita.SetContent(myServerInfo.Address, myServerInfo.Port, header, byeD);
            requesticita.RequestBaseId = myServerInfo.SessionId;
            requesticita.RequestCorrelationId = myDeviceInfo.SessionId;
            // The counter is advanced only after its value is copied into the request. If anything
            // earlier throws, the counter stays unchanged.
            requesticita.RequestSeqNumber = myDeviceInfo.NextSeqNumber;
            myDeviceInfo.AdvanceSeqNumber();

            requesticita.RequestActionMagicId = TI_6000WD_ActionMagicId.None;
            requesticita.RequestActionMagicId2 = 10;
            return requesticita;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating a message Call.Bye", ex);
        }
    }
    public Ti6000Message CreateControlUnlockMessage()
    {
        try
        {
            var uLock = XDocument.Parse(MessageBuilder["TI_6000WD_ControlUnlockRequest.xml"]);

            //---CHANGE THE VALUES ON THE XML
            //---FROM OUR SERVER
            uLock.Descendants("from").Elements("device-id").First().Value = "330103018000010254";
            uLock.Descendants("from").Elements("host").First().Value = myServerInfo.DeviceName;
            uLock.Descendants("from").Elements("end-type").First().Value = myDeviceInfo.EndType;
            uLock.Descendants("from").Elements("display-name").First().Value = myServerInfo.DateCode;

            //---TO THE TERMINAL
            uLock.Descendants("to").Elements("display-name").First().Value = "10116901";
            // Here the to node receives the server's AuthToken and Channel, the values that
            // BuildSystemExtensionResponse writes into from.
            uLock.Descendants("to").Elements("device-id").First().Value = myServerInfo.AuthToken;
            uLock.Descendants("to").Elements("end-type").First().Value = myServerInfo.Channel;

            byte[] header = BodyEncoder.EncodeControlUnlock();
            var requesticita = new Ti6000Message();
            requesticita.SetContent(myServerInfo.Address, myServerInfo.Port, header, uLock);

            // Uses the separate ControlSeqNumber counter and leaves RequestBaseId and
            // RequestCorrelationId unset, unlike the call requests.
            requesticita.RequestSeqNumber = myDeviceInfo.ControlSeqNumber;
            requesticita.RequestActionMagicId = TI_6000WD_ActionMagicId.None;

            // Incremented only after SetContent succeeds. For example, a counter at 5 yields a
            // message with 5 and leaves 6 for the next unlock.
            myDeviceInfo.ControlSeqNumber++;
            return requesticita;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating a message Control.unlock", ex);
        }
    }
    public Ti6000Message CreateCallAckMessage()
    {
        try
        {
            // Reuses the hang-up message, so the ack shares its template, header, CurrentSeqNumber
            // and RequestActionMagicId2 of 2, and changes only the action id. A failure there
            // arrives as ParsingException and is wrapped a second time.
            var requesticita = this.CreateCallHangUpMessage();
            requesticita.RequestActionMagicId = TI_6000WD_ActionMagicId.Other;
            return requesticita;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Error when creating a message Call.ack", ex);
        }
    }

    #endregion

    #region Metodos Privado
    /// <summary>
    /// Copies header values from h and attaches contentMsg first, then overwrites the two action
    /// fields; reversing the order would let the copy replace them.
    /// </summary>
    private void PopulateKeepAliveMessage(byte requestActionMagicId2, Ti6000Message h, XDocument contentMsg, TI_6000WD_ActionMagicId actionMagicId, Ti6000Message destUnitInfo)
    {
        destUnitInfo.PopulateWithValuesFromRequest(TI_6000WD_MessageType.Content, h, contentMsg);
        destUnitInfo.RequestActionMagicId2 = requestActionMagicId2;
        destUnitInfo.RequestActionMagicId = actionMagicId;
    }
    /// <summary>
    /// Shared by every call message. The from node gets server values, and the to node mixes the
    /// server's DateCode and DeviceName with the fixed device-id literal and the device's EndType.
    /// </summary>
    private void CallPopulateNodes(XDocument doc)
    {
        //---CHANGE THE VALUES ON THE XML
        doc.Descendants("call-id").First().Value = myDeviceInfo.CallID;
        //---FROM OUR SERVER
        doc.Descendants("from").Elements("device-id").First().Value = myServerInfo.AuthToken;
        doc.Descendants("from").Elements("host").First().Value = myServerInfo.DeviceName;
        doc.Descendants("from").Elements("end-type").First().Value = myServerInfo.Channel;
        doc.Descendants("to").Elements("display-name").First().Value = myServerInfo.DateCode;
        //---TO THE TERMINAL
        doc.Descendants("to").Elements("host").First().Value = myServerInfo.DeviceName;
        doc.Descendants("to").Elements("device-id").First().Value = "330103018000010254";
        doc.Descendants("to").Elements("end-type").First().Value = myDeviceInfo.EndType;

    }
    #endregion
}
