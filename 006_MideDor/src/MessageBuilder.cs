/*
 * Builds outgoing SipMessage instances with XML bodies for a device dialog and reads fields back
 * out of incoming requests. MessageBuilder parses an XML template from the embedded resources for
 * each message kind. It then writes values from the stored EndpointInfo (the local agent) and
 * DialogContext (the dialog's far side) into the first matching elements. Response builders fill a
 * caller-supplied message through AddContent, while request builders create a new message with
 * AttachContent and a token from TokenGenerator. Initialize must run before any builder that reads
 * the stored fields, and BuildByeRequest and BuildUnlockRequest change the stored DialogContext.
 * Each public method wraps any failure in a ParsingException.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

using Basic.Exceptions;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;

class MessageBuilder
{
    /// <summary>
    /// Dialog-side context read by most builders for call ids, the signal port, the IP and the
    /// agent type; BuildByeRequest clears it and BuildUnlockRequest advances its UnlockActionId.
    /// </summary>
    private DialogContext m_DispCord;
    /// <summary>
    /// Local endpoint data used for from-addresses, the device id, the phone number and the ports
    /// that outgoing requests are attached with.
    /// </summary>
    private EndpointInfo m_AgentInfo;
    
    /// <summary>
    /// Only stores the references without checking them, so a null argument shows up later as a
    /// ParsingException from the first builder that dereferences it.
    /// </summary>
    public void Initialize(DialogContext dispInfo, EndpointInfo agentInfo)
    {
        m_DispCord = dispInfo;
        m_AgentInfo = agentInfo;
    }
    
    /// <summary>
    /// Needs no stored state: it echoes the sender's transport address and port into the first
    /// ip-address and port elements, then adds the body with Attempt set to 2.
    /// </summary>
    public void BuildRegisterResponse(SipMessage request, SipMessage response)
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_RegisterResponse);

            // Заполнение шаблона данными из запроса
            xmlResponse.Descendants("ip-address").First().Value = request.FromAddress.ToString();
            // InvariantCulture keeps the port as plain digits whatever the thread culture is.
            xmlResponse.Descendants("port").First().Value = request.FromPort.ToString(CultureInfo.InvariantCulture);

            // Базовое заполнение
            BaseResponsePacket(2, request, xmlResponse, TI_6000WD_ActionMagicId.Other, response);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании ответа Register", ex);
        }
    }

    /// <summary>
    /// Adds a KeepAlive content built from the request with a null XML body; Attempt is 4.
    /// </summary>
    public void Init_CreateRegisterKeepAlive(SipMessage request, SipMessage response)
    {
        try
        {
            response.AddContent(TI_6000WD_MessageType.KeepAlive, request, null);

            response.Attempt = 4;
            response.ActionMagicId = TI_6000WD_ActionMagicId.Other;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании сообщения Register.KeepAlive сообщения", ex);
        }
    }

    /// <summary>
    /// The from block describes the local agent and the to block describes the dialog side. The
    /// agent block mixes both: the dialog's AgentType and IP, the local phone number, and a fixed
    /// device id. Attempt is 12.
    /// </summary>
    public void BuildSystemResponse(SipMessage request, SipMessage response)
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_SystemResponse);

            // Заполнение шаблона данными из запроса
            xmlResponse.Descendants("from").Elements("device-id").First().Value = m_AgentInfo.DeviceId;
            xmlResponse.Descendants("from").Elements("host").First().Value = m_AgentInfo.IP;
            xmlResponse.Descendants("from").Elements("end-type").First().Value = m_AgentInfo.EndType;

            // Второй адрес из запроса
            xmlResponse.Descendants("to").Elements("device-id").First().Value = m_DispCord.Name;
            xmlResponse.Descendants("to").Elements("host").First().Value = m_DispCord.IP;
            xmlResponse.Descendants("to").Elements("end-type").First().Value = m_DispCord.Type;

            // Третий адрес из запроса
            xmlResponse.Descendants("agent").Elements("end-type").First().Value = m_DispCord.AgentType;
            // The same literal device id appears in BaseResponsePacket(XDocument) and
            // BuildUnlockRequest, so a change has to be made in all three places.
            xmlResponse.Descendants("agent").Elements("device-id").First().Value = "330103018000010254";
            xmlResponse.Descendants("agent").Elements("ip-address").First().Value = m_DispCord.IP;
            xmlResponse.Descendants("agent").Elements("tel-num").First().Value = m_AgentInfo.PhoneNumber;

            // Базовое заполнение
            BaseResponsePacket(12, request, xmlResponse, TI_6000WD_ActionMagicId.Other, response);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании ответа System.Extension", ex);
        }
    }

    /// <summary>
    /// The header fill comes first, then the two audio blocks. audio-send pairs the dialog IP with
    /// audioPorts.SendPort, and audio-receive pairs the agent IP with audioPorts.ReceivePort. The
    /// message is tagged InviteResponse with Attempt 2.
    /// </summary>
    public void Init_CreateCallInviteResponse(SipMessage request, AudioEndpoint audioPorts, SipMessage response)
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_CallInviteResponse);

            // Заполнение шаблона данными из запроса
            BaseResponsePacket(xmlResponse);

            xmlResponse.Descendants("audio-send").Elements("ip-address").First().Value = m_DispCord.IpAddress.ToString();
            xmlResponse.Descendants("audio-send").Elements("port").First().Value = audioPorts.SendPort.ToString(CultureInfo.InvariantCulture);

            xmlResponse.Descendants("audio-receive").Elements("ip-address").First().Value = m_AgentInfo.IpAddress.ToString();
            xmlResponse.Descendants("audio-receive").Elements("port").First().Value = audioPorts.ReceivePort.ToString(CultureInfo.InvariantCulture);

            // Базовое заполнение
            BaseResponsePacket(2, request, xmlResponse, TI_6000WD_ActionMagicId.InviteResponse, response);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании ответа Call.Invite", ex);
        }
    }

    /// <summary>
    /// Only the common header is filled. Attempt is 13, and the call action id is forced to 0.
    /// </summary>
    public void BuildUnknownCallResponse(SipMessage request, SipMessage response)
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_CallUnknownResponse);

            // Заполнение шаблона данными из запроса
            BaseResponsePacket(xmlResponse);

            // Базовое заполнение
            BaseResponsePacket(13, request, xmlResponse, TI_6000WD_ActionMagicId.Other, response);

            // Set after AddContent, so it replaces any value that was left while adding the
            // content.
            response.CallActionId = 0;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании Call.KeepAlive сообщения", ex);
        }
    }

    /// <summary>
    /// Creates a new message instead of filling one. It goes from the agent's address and
    /// PortForHosts with the hang-up token, and from the agent signal port to the dialog signal
    /// port. It carries the dialog's current CallActionId and Attempt 2.
    /// </summary>
    public SipMessage BuildHangUpRequest()
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_CallHangUpResponse);

            // Заполнение шаблона данными из запроса
            BaseResponsePacket(xmlResponse);

            byte[] mesResponse = TokenGenerator.CreateHangUpToken();

            SipMessage response = new SipMessage();
            response.AttachContent(m_AgentInfo.IpAddress, m_AgentInfo.PortForHosts, mesResponse, xmlResponse);
            response.SourcePort = m_AgentInfo.SignalPort;
            response.DestinationPort = m_DispCord.SignalPort;
            response.CallActionId = m_DispCord.CallActionId;
            response.ActionMagicId = TI_6000WD_ActionMagicId.HangUp;

            response.Attempt = 2;

            return response;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании сообщения Call.HangUp", ex);
        }
    }

    /// <summary>
    /// Every dialog value the message needs (CallId via the header fill, the signal port and
    /// ByeActionId) is read before m_DispCord.Clear(). The built message therefore keeps them
    /// whatever Clear resets. ActionMagicId is None and Attempt is 10.
    /// </summary>
    public SipMessage BuildByeRequest()
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_CallByeRequest);

            // Заполнение шаблона данными из запроса
            BaseResponsePacket(xmlResponse);

            byte[] mesResponse = TokenGenerator.CreateByeToken();

            SipMessage response = new SipMessage();
            response.AttachContent(m_AgentInfo.IpAddress, m_AgentInfo.PortForHosts, mesResponse, xmlResponse);
            response.SourcePort = m_AgentInfo.SignalPort;
            response.DestinationPort = m_DispCord.SignalPort;
            response.CallActionId = m_DispCord.ByeActionId;

            // Разъединение
            m_DispCord.Clear();

            response.ActionMagicId = TI_6000WD_ActionMagicId.None;
            response.Attempt = 10;

            return response;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании сообщения Call.Bye", ex);
        }
    }

    /// <summary>
    /// Fills from and to directly instead of using the common header, so no call-id is written.
    /// Unlike HangUp and Bye, it sets no signal ports and no Attempt.
    /// </summary>
    public SipMessage BuildUnlockRequest()
    {
        try
        {
            // Загрузка
            XDocument xmlResponse = XDocument.Parse(MideDor.Properties.Resources.TI_6000WD_ControlUnlockRequest);

            // Заполнение шаблона данными из запроса
            xmlResponse.Descendants("from").Elements("device-id").First().Value = "330103018000010254";
            xmlResponse.Descendants("from").Elements("host").First().Value = m_AgentInfo.IP;
            xmlResponse.Descendants("from").Elements("end-type").First().Value = m_DispCord.AgentType;
            xmlResponse.Descendants("from").Elements("display-name").First().Value = m_AgentInfo.PhoneNumber;

            xmlResponse.Descendants("to").Elements("display-name").First().Value = "10116901";
            xmlResponse.Descendants("to").Elements("device-id").First().Value = m_AgentInfo.DeviceId;
            xmlResponse.Descendants("to").Elements("end-type").First().Value = m_AgentInfo.EndType;

            byte[] mesResponse = TokenGenerator.CreateUnlockToken();

            SipMessage response = new SipMessage();
            response.AttachContent(m_AgentInfo.IpAddress, m_AgentInfo.PortForHosts, mesResponse, xmlResponse);
            response.CallActionId = m_DispCord.UnlockActionId;
            response.ActionMagicId = TI_6000WD_ActionMagicId.None;

            // Счетчик
            m_DispCord.UnlockActionId++;

            return response;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании сообщения Control.Unlock", ex);
        }
    }

    /// <summary>
    /// Reuses BuildHangUpRequest, so the template, token, ports and Attempt 2 are the same, and
    /// only ActionMagicId changes to Other. A hang-up failure ends up wrapped twice in
    /// ParsingException.
    /// </summary>
    public SipMessage BuildAckRequest()
    {
        try
        {
            SipMessage response = BuildHangUpRequest();
            response.ActionMagicId = TI_6000WD_ActionMagicId.Other;

            return response;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при создании сообщения Call.Ack", ex);
        }
    }

    // ********************************************************************************************
    private void BaseResponsePacket(byte type, SipMessage request, XDocument xmlResponse, TI_6000WD_ActionMagicId actionMagicId, SipMessage response)
    {
        // The XML body is added as Content built from the request. The byte passed as type becomes
        // Attempt, and the given action id is stored unchanged.
        response.AddContent(TI_6000WD_MessageType.Content, request, xmlResponse);
        response.Attempt = type;

        response.ActionMagicId = actionMagicId;
    }

    /// <summary>
    /// Fills the header common to call messages: call-id from the dialog, and from as the local
    /// agent. The to block gets the agent's phone number and IP, the fixed device id and the
    /// dialog's AgentType. If the template lacks any of these elements, First throws, and the
    /// calling builder wraps the exception.
    /// </summary>
    private void BaseResponsePacket(XDocument xmlResponse)
    {
        xmlResponse.Descendants("call-id").First().Value = m_DispCord.CallId;

        xmlResponse.Descendants("from").Elements("device-id").First().Value = m_AgentInfo.DeviceId;
        xmlResponse.Descendants("from").Elements("host").First().Value = m_AgentInfo.IP;
        xmlResponse.Descendants("from").Elements("end-type").First().Value = m_AgentInfo.EndType;

        // Тел. номер
        xmlResponse.Descendants("to").Elements("display-name").First().Value = m_AgentInfo.PhoneNumber;

        xmlResponse.Descendants("to").Elements("host").First().Value = m_AgentInfo.IP;
        xmlResponse.Descendants("to").Elements("device-id").First().Value = "330103018000010254";
        xmlResponse.Descendants("to").Elements("end-type").First().Value = m_DispCord.AgentType;
    }

}

/// <summary>
/// Stateless. Each method reads the request's XML Content and transport fields, and wraps any
/// failure in ParsingException.
/// </summary>
class MessageParser
{
    public void ParseRegisterRequest(SipMessage request, out EndpointInfo info)
    {
        // Because out writes through to the caller's variable, the caller sees null if parsing
        // throws.
        info = null;
        try
        {
            XDocument xdoc = request.Content;

            string name = xdoc.Descendants("device-id").First().Value;
            string IP = xdoc.Descendants("ip-address").First().Value;

            // Mixes sources: the transport address, port and sequence number come from the
            // request, while the device-id and the textual ip-address come from the XML.
            info = new EndpointInfo(request.FromAddress, request.FromPort, IP, name, request.FromSequenceNumber);
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при парсинге запроа Register", ex);
        }
    }

    public void ParseRecipient(SipMessage request, out string name, out string IP, out string telNum)
    {
        name = null;
        IP = null;
        telNum = null;
        try
        {
            XDocument xdoc = request.Content;

            name = xdoc.Descendants("to").Elements("device-id").First().Value;
            IP = xdoc.Descendants("to").Elements("host").First().Value;
            // Unlike the two lines above, display-name is taken from its first occurrence anywhere
            // in the document and is not limited to the to block.
            telNum = xdoc.Descendants("display-name").First().Value;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при парсинге запроа System.Extension", ex);
        }
    }

    public void ParseInviteRequest(SipMessage request, out uint sourcePort, out int receivePort, out int receiveBitrate, out int sendBitrate, out uint callActionId)
    {
        try
        { 
            sourcePort = request.SourcePort;

            XDocument xdoc = request.Content;
            // The audio-send bitrate goes to sendBitrate and the audio-receive bitrate goes to
            // receiveBitrate. The port is read from audio-receive only, and all three values are
            // parsed with NumberParser.ExtractInt.
            string txtBits = xdoc.Descendants("audio-send").Elements("bitrate").First().Value;
            sendBitrate = NumberParser.ExtractInt(txtBits, 0);

            txtBits = xdoc.Descendants("audio-receive").Elements("bitrate").First().Value;
            receiveBitrate = NumberParser.ExtractInt(txtBits, 0);
            
            string txtPort = xdoc.Descendants("audio-receive").Elements("port").First().Value;
            receivePort = NumberParser.ExtractInt(txtPort, 0);

            callActionId = request.CallActionId;
        }
        catch (Exception ex)
        {
            throw new ParsingException("Ошибка при парсинге запроса Call.Invite", ex);
        }
    }
}
