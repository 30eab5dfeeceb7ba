/*
 * Sorts runnable messages by send type. Message entries are delivered to local devices only,
 * PushAndMessage entries are delivered locally and forwarded, and any other type is dropped. For
 * each registered device, SendToDevice keeps the messages whose recipients match the device's user
 * name. It then checks the server is known and connected, and posts those messages with the
 * default server id and version. Forwarding sends one MobilePushRequest to each server id other
 * than the default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ActiveDirectory;
using Gardalor.Archive;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.MobilePush;

public class PushMessageSender : IService, IMobilePushSender
{
    private readonly IMobilePushService mobilePushService;
    private readonly IServerInfoProvider serverInfoProvider;
    private readonly IVersionProvider versionProvider;

    public PushMessageSender(
        IMobilePushService pushService,
        IServerInfoProvider serverInfo,
        IVersionProvider version)
    {
        mobilePushService = pushService;
        serverInfoProvider = serverInfo;
        versionProvider = version;
    }

    public void SendMobilePushMessages(
        IEnumerable<MobilePushRunnableMessage> messages)
    {
        List<MobilePushMessage> messagesToSend = new List<MobilePushMessage>();
        List<MobilePushRunnableMessage> messagesToForward = new List<MobilePushRunnableMessage>();
        foreach (MobilePushRunnableMessage message in messages)
        {
            if (message.SendType == MobilePushSendType.Message)
            {
                messagesToSend.Add(message);
                continue;
            }

            // A message of any other send type reaches neither list.
            if (message.SendType != MobilePushSendType.PushAndMessage)
                continue;

            messagesToSend.Add(message);
            messagesToForward.Add(message);
        }

        foreach (MobilePushDeviceInfo device in mobilePushService.Devices)
        {
            SendToDevice(device, messagesToSend);
        }

        ForwardToOtherServers(messagesToForward);
    }

    private void SendToDevice(
        MobilePushDeviceInfo device,
        List<MobilePushMessage> messages)
    {
        // FilterMessages runs lazily, so the name matching runs again on each enumeration, once
        // for Any and once inside SendMessages.
        IEnumerable<MobilePushMessage> deviceMessages = FilterMessages(device, messages);
        if (!deviceMessages.Any())
            return;

        // This applies the same predicate to the same list as FilterMessages, so it passes exactly
        // when deviceMessages is non-empty.
        if (!messages.Exists(message =>
            message.UsersToSend.Exists(
                devUser =>
                    AreUserNamesSimilar(devUser, device))))
            return;

        if (!serverInfoProvider.IsKnownServer(device.UserName))
            return;

        if (!serverInfoProvider.IsConnected())
            return;

        // This sets InitiatorName on every message in the list, not only the filtered ones. The
        // list is shared by all devices in the caller's loop, so each device overwrites the
        // previous value.
        foreach (MobilePushMessage pushMessage in messages)
            pushMessage.InitiatorName = device.UserName;

        var webSender = new MobilePushWebRequestSender();
        string version = versionProvider.GetVersion();
        webSender.SendMessages(device, deviceMessages,
            serverInfoProvider.GetDefaultServerId().ToString(), version);
    }

    private void ForwardToOtherServers(
        IEnumerable<MobilePushRunnableMessage> messages)
    {
        Guid defaultServerId = serverInfoProvider.GetDefaultServerId();
        foreach (Guid serverId in serverInfoProvider.GetServerIds())
        {
            // The default server's id is the one used for the local sends above, so it is left out
            // here.
            if (serverId == defaultServerId)
                continue;

            ServerUrls urls = serverInfoProvider.GetServerUrls(serverId);
            AuthInfo authInfo = new AuthInfo
            {
                UserName = serverInfoProvider.GetHostName(),
                Password = serverInfoProvider.GetVersion()
            };
            // The List that SendMobilePushMessages passes is not an array, so it is copied again
            // on every server iteration.
            var messageArray = messages as MobilePushRunnableMessage[] ?? messages.ToArray();
            // There is no emptiness check, so a request goes to each other server even when
            // nothing is forwarded.
            CommandSender.SendRequest(new MobilePushRequest(urls, serverId, authInfo,
                messageArray.ToArray()));
        }
    }

    /// <summary>
    /// Active Directory users are matched by FullUserName and other users by Name, both with
    /// case-sensitive string equality.
    /// </summary>
    private bool AreUserNamesSimilar(User user, MobilePushDeviceInfo deviceInfo)
    {
        var devUser = user as ActiveDirectoryUser;
        if (devUser != null)
            return devUser.FullUserName == deviceInfo.UserName;
        return user.Name == deviceInfo.UserName;
    }

    private IEnumerable<MobilePushMessage> FilterMessages(
        MobilePushDeviceInfo device,
        IEnumerable<MobilePushMessage> messages)
    {
        foreach (MobilePushMessage message in messages)
        {
            if (!message.UsersToSend.Exists(devUser =>
                AreUserNamesSimilar(devUser, device)))
                continue;

            yield return message;
        }
    }
}
