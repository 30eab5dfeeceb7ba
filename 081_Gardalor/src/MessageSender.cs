/*
 * Routes outgoing push messages. For each registered device it picks the messages addressed to
 * that device's user and sends them through the push HTTP client. It then forwards storage-bound
 * messages to every other server as queued requests. AreUserNamesSimilar is the one matching rule,
 * used both to filter messages and to gate a device. A device is sent to only after the message
 * holder accepts its user name as a server name and reports a valid license. Message objects are
 * shared across devices and changed in place.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ActiveDirectory;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.MobilePush;

/// <summary>
/// Класс, отвечающий за логику обработки сообщений
/// </summary>
public class MessageSender : IService, IMobilePushSender {
    private readonly IMobilePushDeviceRegistry _deviceRegistry;
    private readonly IMessageHolder _messageHolder;

    public MessageSender(IMobilePushDeviceRegistry deviceRegistry, IMessageHolder messageHolder) {
        _deviceRegistry = deviceRegistry;
        _messageHolder = messageHolder;
    }

    public void SendMobilePushMessages(IEnumerable<MobilePushRunnableMessage> messages) {
        var apnsMessages = new List<MobilePushMessage>();
        var messagesToSaveToStorage = new List<MobilePushRunnableMessage>();
        // AppleAndAndroid and ToUsers messages go only to devices. InStorage messages go to
        // devices and also to other servers. Any other send type is left out of both lists.
        foreach(var message in messages) {
            if(message.SendType == MobilePushSendType.AppleAndAndroid || message.SendType == MobilePushSendType.ToUsers) {
                apnsMessages.Add(message);
            } else if(message.SendType == MobilePushSendType.InStorage) {
                apnsMessages.Add(message);
                messagesToSaveToStorage.Add(message);
            }
        }

        // Every device gets the whole candidate list; the filtering by user happens inside
        // SendMessages.
        foreach(var deviceInfo in _deviceRegistry.MobilePushDevices) {
            SendMessages(deviceInfo, apnsMessages);
        }

        SaveMessagesToStorage(messagesToSaveToStorage);
    }

    private void SendMessages(MobilePushDeviceInfo deviceInfo, List<MobilePushMessage> messages) {
        // This is a lazy iterator, so Any, the foreach and the HTTP send each re-run the user-name
        // filter over messages.
        var messagesToSave = GetActualMessages(deviceInfo, messages);
        if(!messagesToSave.Any()) {
            return;
        }

        if(!messages.Exists(m => m.UsersToSend.Exists(devUser => AreUserNamesSimilar(devUser, deviceInfo)))) {
            return;
        }

        // Each early return drops this device's messages without reporting anything to the caller.
        if(!_messageHolder.ValidateServerName(deviceInfo.UserName)) {
            return;
        }

        if(!_messageHolder.IsLicenseValid()) {
            return;
        }

        // Only the messages picked for this device take this device's user name as initiator.
        foreach(var mobilePushMessage in messagesToSave) {
            // Because message objects are shared, a message matched by several devices is
            // overwritten once per device. At the time of this device's send, it holds this
            // device's user name.
            mobilePushMessage.InitiatorName = deviceInfo.UserName;
        }

        var httpClient = new MobilePushHttpClient();
        httpClient.SendMessages(deviceInfo, messagesToSave, _messageHolder.GetDefaultServerId().ToString());
    }

    private void SaveMessagesToStorage(IEnumerable<MobilePushRunnableMessage> messages) {
        var serverId = _messageHolder.GetDefaultServerId();
        // Forwards to every known server id except the default one, with fresh credentials built
        // from the host name and the mobile-push password for each server.
        foreach(var clientPublicIp in _messageHolder.GetServerIds()) {
            if(clientPublicIp == serverId) {
                continue;
            }

            var serverIp = _messageHolder.GetServerDescription(clientPublicIp);
            var authInfo = new AuthInfo {
                UserName = _messageHolder.GetHostName(),
                Password = _messageHolder.GetPasswordToMobilePushServer()
            };

            // Reuses the sequence if it is already an array and otherwise copies it. With no
            // messages the method returns at the first non-default server, so nothing is enqueued
            // for any server.
            var mobilePushRunnableMessages = messages as MobilePushRunnableMessage[] ?? messages.ToArray();
            if(!mobilePushRunnableMessages.Any()) {
                return;
            }

            CommandRequestExecutor.EnqueueCommand(new MobilePushRequest(serverIp, clientPublicIp, authInfo,
                mobilePushRunnableMessages.ToArray()));
        }
    }

    private bool AreUserNamesSimilar(User user, MobilePushDeviceInfo deviceInfo) {
        var adUser = user as ActiveDirectoryUser;
        if(adUser != null) {
            return adUser.FullUserName == deviceInfo.UserName;
        }

        return user.Name == deviceInfo.UserName;
    }

    private IEnumerable<MobilePushMessage> GetActualMessages(MobilePushDeviceInfo deviceInfo,
        IEnumerable<MobilePushMessage> messages) {
        foreach(var mobilePushMessage in messages) {
            if(mobilePushMessage.UsersToSend.Exists(devUser => AreUserNamesSimilar(devUser, deviceInfo))) {
                yield return mobilePushMessage;
            }
        }
    }
}
