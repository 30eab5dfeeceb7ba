/*
 * Builds outgoing TI6000WD packets, either as replies written into a caller-supplied TrueIpPacket
 * or as new packets returned to the caller. Each message starts from an XML template that
 * LoadTemplates reads from embedded resources and that is parsed afresh on every call; its fields
 * are then overwritten from the stored endpoint objects and the request. LoadTemplates must run
 * before any builder, and SetEndpoints before every builder except the two Register ones, because
 * those fields are null until then. Failures are rethrown as ParsingException with the original as
 * inner exception, and CreateCallBye and CreateControlUnlock also advance counters on the stored
 * PeerConnection.
 */
using Basic;
using MideDor.DevCon.TrueIP.TI6000WD.Messages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

class ResponseMessageFactory
{
    /// <summary>
    /// Endpoint passed as from to SetEndpoints; every packet created from scratch is addressed with
    /// its Address and Port, and its fields fill the from and to blocks of the templates.
    /// </summary>
    private CallerInfo _from;
    /// <summary>
    /// Peer data passed as ids to SetEndpoints; besides identity fields it carries the Step and
    /// State counters that CreateCallBye and CreateControlUnlock advance, so their values carry
    /// over between calls while the same object stays set.
    /// </summary>
    private PeerConnection _ids;
    // Шаблоны для xml ответов
    private Dictionary<string, string> _xmlResponseTemplates;

    /// <summary>
    /// Загружает шаблоны xml ответов
    /// </summary>
    public void LoadTemplates() 
    {
        // Replaces the whole dictionary; builders look templates up by keys such as
        // TI_6000WD_RegisterResponse.xml, and a key absent from it makes the indexer throw
        // KeyNotFoundException, which each builder wraps as ParsingException.
        _xmlResponseTemplates = ResourceLoader.ReadEmbeddedResources("MideDor.DevCon.TrueIP.TI6000WD.XmlResponseTemplates", typeof(ResponseMessageFactory));
    }

    /// <summary>
    /// Задает участников обмена
    /// </summary>
    /// <param name="ids">информация о том с каким участником идет обмен</param>
    /// <param name="from">информация об участнике обмена</param>
    public void SetEndpoints( PeerConnection ids, CallerInfo from)
    {
        // Must be called before any builder that reads _from or _ids; otherwise they dereference
        // null, and the resulting NullReferenceException surfaces as a ParsingException.
        _from = from;
        _ids = ids;
    }

    /// <summary>
    /// Создает ответ на запрос Register
    /// </summary>
    /// <param name="requestMessage">Запрос Register</param>
    /// <param name="createResult">Куда положить результат</param>
    public void BuildRegisterResponse( TrueIpPacket requestMessage, TrueIpPacket createResult) 
    {
        try
        {
            // Parsing the template string on each call yields a fresh document, so the edits below
            // never leak into the stored template or into other messages.
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_RegisterResponse.xml"]);
            // ip адрес и порт ответа для принимающей стороны
            xmlData.Descendants("ip-address").First().Value = requestMessage.RemoteAddress.ToString();
            // InvariantCulture keeps the port as plain digits whatever the current thread culture
            // is.
            xmlData.Descendants("port").First().Value = requestMessage.RemotePort.ToString(CultureInfo.InvariantCulture);
            // Отправка ответа
            _createPlainMessage( (byte)0x02, requestMessage, xmlData, TI_6000WD_ActionMagicId.Other, createResult);
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании ответа Register", ex);
        }
    }

    /// <summary>
    /// Создает КипАлив сообщение для Register процедуры.
    /// </summary>
    /// <param name="requestMessage">Запрос Register</param>
    /// <param name="createResult">Куда положить результат</param>
    public void BuildRegisterKeepAlive( TrueIpPacket requestMessage, TrueIpPacket createResult) 
    {
        try
        {
            // A keep-alive carries no XML body, so null content is passed; Flags and ActionId are
            // assigned after BuildResponse so these values override any it set.
            createResult.BuildResponse( TI_6000WD_MessageType.KeepAlive, requestMessage, null );
            createResult.Flags = 4;
            createResult.ActionId = TI_6000WD_ActionMagicId.Other;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании сообщения Register.KeepAlive сообщения", ex);
        }
    }

    /// <summary>
    /// Создает ответ на системное сообщение
    /// </summary>
    /// <param name="requestMessage">Cистемное сообщения</param>
    /// <param name="createResult">Куда положить результат</param>
    public void BuildSystemResponse( TrueIpPacket requestMessage, TrueIpPacket createResult) 
    {
        try
        {
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_SystemResponse.xml"]);
            // Заполняем отправителя
            xmlData.Descendants("from").Elements("device-id").First().Value = _from.Password;
            xmlData.Descendants("from").Elements("host").First().Value = _from.UserName;
            xmlData.Descendants("from").Elements("end-type").First().Value = _from.Channel;
            // Заполняем получателя
            xmlData.Descendants("to").Elements("device-id").First().Value = _ids.PhoneNumber;
            xmlData.Descendants("to").Elements("host").First().Value = _ids.Password;
            xmlData.Descendants("to").Elements("end-type").First().Value = _ids.LastTwoDigits;
            // заполняем информацию об агенте
            xmlData.Descendants("agent").Elements("end-type").First().Value = _ids.ProductSuffix;
            xmlData.Descendants("agent").Elements("device-id").First().Value = "330103018000010254";
            xmlData.Descendants("agent").Elements("ip-address").First().Value = _ids.Password;
            xmlData.Descendants("agent").Elements("tel-num").First().Value = _from.SessionId;
            // Отправка ответа
            _createPlainMessage( (byte)0x0c, requestMessage, xmlData, TI_6000WD_ActionMagicId.Other, createResult);
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании ответа System.Extension", ex);
        }
    }

    /// <summary>
    /// Создает ответ на Call.Invite сообщение
    /// </summary>
    /// <param name="requestMessage">Call.Invite сообщение</param>
    /// <param name="createResult">Куда положить результат</param>
    public void BuildCallInviteResponse( TrueIpPacket requestMessage, AudioInfo callInit, TrueIpPacket createResult) 
    {
        try
        {
            // Call-id and the from/to blocks are filled by _fillCallId, which the hang-up, bye and
            // unknown messages also use, so all call messages carry the same identifiers.
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_CallInviteResponse.xml"]);
            // Вносим call-id уже известный нам
            _fillCallId(xmlData);
            // ip адрес и порт ответа для принимающей стороны
            xmlData.Descendants("audio-send").Elements("ip-address").First().Value = _ids.RemoteAddress.ToString();
            // The ports come from callInit: _ClientAudio goes into audio-send and _RemoteAudio
            // into audio-receive, while the addresses are taken from _ids and _from respectively.
            xmlData.Descendants("audio-send").Elements("port").First().Value = callInit._ClientAudio.ToString(CultureInfo.InvariantCulture);
            xmlData.Descendants("audio-receive").Elements("ip-address").First().Value = _from.Address.ToString();
            xmlData.Descendants("audio-receive").Elements("port").First().Value = callInit._RemoteAudio.ToString(CultureInfo.InvariantCulture);
            // Отправка ответа
            _createPlainMessage( (byte)0x02, requestMessage, xmlData, TI_6000WD_ActionMagicId.InviteResponse, createResult);
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании ответа Call.Invite", ex);
        }
    }

    /// <summary>
    /// Создает сообщение Call.KeepAlive
    /// </summary>
    /// <param name="requestMessage">Cообщение Call.Invite</param>
    /// <param name="createResult">Куда положить результат</param>
    public void BuildCallUnknownResponse( TrueIpPacket requestMessage, TrueIpPacket createResult) 
    {
        try
        {
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_CallUnknownResponse.xml"]);
            _fillCallId(xmlData);
            _createPlainMessage( (byte)13, requestMessage, xmlData, TI_6000WD_ActionMagicId.Other, createResult);
            // Assigned after _createPlainMessage so that it overrides any sequence number
            // BuildResponse set from the request.
            createResult.SequenceNumber = 0;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании Call.KeepAlive сообщения", ex);
        }
    }

    /// <summary>
    /// Создает сообщение Call.HAngUp
    /// </summary>
    public TrueIpPacket CreateCallHangUp()
    {
        try
        {
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_CallHangUpResponse.xml"]);
            _fillCallId(xmlData);
            // Полное сообщение
            var fullMessage = PayloadGenerator.CreateHangUpPayload();

            // Unlike the reply builders, this packet is created from scratch: it targets _from's
            // address and port, and its header ids come from the stored endpoints rather than from
            // a request.
            var retVal = new TrueIpPacket();
            retVal.ParseBufferWithContent( _from.Address, _from.Port, fullMessage, xmlData);
            retVal.SenderId = _from.Sequence;
            retVal.ReceiverId = _ids.SequenceNumber;
            // The sequence number reuses _ids.SessionId without advancing anything, so repeated
            // hang-ups carry the same value, unlike Bye and Unlock, which step a counter.
            retVal.SequenceNumber = _ids.SessionId;
            retVal.ActionId = TI_6000WD_ActionMagicId.HangUp;
            retVal.Flags = 2;

            return retVal;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании сообщения Call.HangUp", ex);
        }
    }

    /// <summary>
    /// Создает сообщение Call.Bye
    /// </summary>
    public TrueIpPacket CreateCallBye()
    {
        try
        {
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_CallByeRequest.xml"]);
            _fillCallId(xmlData);
            // Полное сообщение
            var fullMessage = PayloadGenerator.CreateByePayload();

            var retVal = new TrueIpPacket();
            retVal.ParseBufferWithContent( _from.Address, _from.Port, fullMessage, xmlData);
            retVal.SenderId = _from.Sequence;
            retVal.ReceiverId = _ids.SequenceNumber;
            // Step is read before AdvanceStep, so this message uses the current value and the next
            // Bye gets the following one; if anything earlier throws, the step is not advanced.
            retVal.SequenceNumber = _ids.Step;
            _ids.AdvanceStep();
            retVal.ActionId = TI_6000WD_ActionMagicId.None;
            retVal.Flags = 10;
            
            return retVal;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании сообщения Call.Bye", ex);
        }
    }

    /// <summary>
    /// Создает сообщение Control.Unlock
    /// </summary>
    public TrueIpPacket CreateControlUnlock()
    {
        try
        {
            var xmlData = XDocument.Parse(_xmlResponseTemplates["TI_6000WD_ControlUnlockRequest.xml"]);
            var fromElements = xmlData.Descendants("from");
            // Заполняем отправителя
            fromElements.Elements("device-id").First().Value = "330103018000010254";
            fromElements.Elements("host").First().Value = _from.UserName;
            fromElements.Elements("end-type").First().Value = _ids.ProductSuffix;
            fromElements.Elements("display-name").First().Value = _from.SessionId;
            // Заполняем получателя
            var toElements = xmlData.Descendants("to");
            toElements.Elements("display-name").First().Value = "10116901";
            toElements.Elements("device-id").First().Value = _from.Password;
            toElements.Elements("end-type").First().Value = _from.Channel;
            // Полное сообщение
            var fullMessage = PayloadGenerator.CreateUnlockPayload();
            
            var retVal = new TrueIpPacket();
            retVal.ParseBufferWithContent( _from.Address, _from.Port, fullMessage, xmlData);
            // Same read-then-increment pattern as CreateCallBye, here on _ids.State; the increment
            // runs only after the packet has been built, so a failed build leaves the counter
            // unchanged.
            retVal.SequenceNumber = _ids.State;
            retVal.ActionId = TI_6000WD_ActionMagicId.None;
            ++_ids.State;

            return retVal;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании сообщения Control.Unlock", ex);
        }
    }

    /// <summary>
    /// Создает сообщение для ответа на Call.Bye
    /// </summary>
    public TrueIpPacket CreateCallByeResponse()
    {
        try
        {
            // Reuses the hang-up packet and changes only ActionId, so a failure arrives as a
            // ParsingException wrapping the one thrown by CreateCallHangUp.
            var byeResponse = CreateCallHangUp();
            byeResponse.ActionId = TI_6000WD_ActionMagicId.Other;
            return byeResponse;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при создании сообщения Call.Ack", ex);
        }
    }

    /// <summary>
    /// Создание простого сообщения
    /// </summary>
    private void _createPlainMessage( byte descriptionCounter, TrueIpPacket requestMessage,  XDocument xmlData, TI_6000WD_ActionMagicId magicId, TrueIpPacket createResult)
    {
        // Flags and ActionId are assigned after BuildResponse so the caller's values (for example
        // 0x02, 0x0c or 13 for Flags) override any it set.
        createResult.BuildResponse( TI_6000WD_MessageType.Content, requestMessage, xmlData); 
        createResult.Flags = descriptionCounter;
        createResult.ActionId = magicId;
    }

    /// <summary>
    /// Заполнение CallId
    /// </summary>
    private void _fillCallId( XDocument xmlData )
    {
        // Requires the template to contain call-id and each listed child under from and to; any
        // missing one makes First throw, which the calling builder wraps. Only the first element
        // of each name is changed.
        xmlData.Descendants("call-id").First().Value = _ids.DisplayName;

        var fromElements = xmlData.Descendants("from");
        fromElements.Elements("device-id").First().Value = _from.Password;
        fromElements.Elements("host").First().Value = _from.UserName;
        fromElements.Elements("end-type").First().Value = _from.Channel;

        var toElements = xmlData.Descendants("to");
        toElements.Elements("display-name").First().Value = _from.SessionId;
        toElements.Elements("host").First().Value = _from.UserName;
        toElements.Elements("device-id").First().Value = "330103018000010254";
        toElements.Elements("end-type").First().Value = _ids.ProductSuffix;
    }
}
