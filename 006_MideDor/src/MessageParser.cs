/*
 * Pulls fields out of three kinds of incoming TI6000WD requests (Register, Extension.System,
 * Call.Invite) by reading named XML elements from the packet's Content and a few header properties
 * of the packet itself. Each method hands its results back through out parameters and takes the
 * first matching element for each field. Any failure, such as a missing element, is rethrown as a
 * ParsingException that names the request and keeps the original exception as its inner exception.
 */
using Basic;
using System;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Вспомогательный тип, упрощающий парсинг сообщений TI6000WD
/// </summary>
class MessageParser
{
    /// <summary>
    /// Прочитать информацию из сообщения Register
    /// </summary>
    public void ParseRegister( TrueIpPacket requestMessage, out CallerInfo remoteInfo )
    {
        // The output starts as null; on any failure the method throws instead of returning, so a
        // caller never receives a partly built CallerInfo.
        remoteInfo = null;

        try
        {
            var xmlData = requestMessage.Content;
            // Descendants searches the whole document, so the first device-id anywhere wins; First
            // throws InvalidOperationException when there is none, and the catch below wraps it.
            var deviceId    = xmlData.Descendants("device-id").    First().Value;
            var remoteHost  = xmlData.Descendants("ip-address"). First().Value;

            remoteInfo = new CallerInfo( requestMessage.RemoteAddress, requestMessage.RemotePort, remoteHost, deviceId, requestMessage.HeaderFlagA );
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при парсинге запроа Register", ex);
        }
    }

    /// <summary>
    /// Прочитать информацию из сообщения Extension.System
    /// </summary>
    public void ParseSystemRequest( TrueIpPacket requestMessage, out string deviceId, out string host, out string name )
    {
        deviceId = null;
        host = null;
        name = null;

        try
        {
            var xmlDoc = requestMessage.Content;
            // Only device-id and host elements that are direct children of a to element are read,
            // so same-named elements under from or elsewhere are ignored.
            deviceId = xmlDoc.Descendants("to").Elements("device-id").First().Value;
            host = xmlDoc.Descendants("to").Elements("host").First().Value;
            name = xmlDoc.Descendants("display-name").First().Value;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при парсинге запроа System.Extension", ex);
        }
    }

    /// <summary>
    /// Прочитать информацию из сообщения Call.Invite
    /// </summary>
    public void ParseCallInvite( TrueIpPacket requestMessage, out uint requestType, out int remoteVideo, out int clientAudio, out int remoteAudio, out UInt32 inviteId )
    {
        try
        {
            // requestType and inviteId come from packet header fields, not from the XML body.
            requestType = requestMessage.SenderId;
            var xmlSenderInfo = requestMessage.Content;
            var receiveBr = xmlSenderInfo.Descendants("audio-send").Elements("bitrate").First().Value;
            remoteAudio = Basic.ConvertHelper.StringToInt(receiveBr, 0);

            var sendBr = xmlSenderInfo.Descendants("audio-receive").Elements("bitrate").First().Value;
            clientAudio = Basic.ConvertHelper.StringToInt(sendBr, 0);

            var remotePort = xmlSenderInfo.Descendants("audio-receive").Elements("port").First().Value;
            remoteVideo = Basic.ConvertHelper.StringToInt(remotePort, 0);

            inviteId = requestMessage.SequenceNumber;
        }
        catch( Exception ex )
        {
            throw new Basic.Exceptions.ParsingException("Ошибка при парсинге запроса Call.Invite", ex);
        }
    }

}
