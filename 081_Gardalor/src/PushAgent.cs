using System;
using System.Collections.Generic;
using Gardalor.ClientServer.Push;
using Gardalor.Config;

/// <summary>
/// Поток push агента. Один поток передает только один канал
/// </summary>
public class PushAgent : AgentBase
{
    /// <summary>
    /// Pause before each reconnect attempt, also used after a redirect.
    /// </summary>
    const int connectionTimeoutMs = 500;
    private string ipAddress;
    private int cloudPort;
    private Guid _channelId;
    private string _login;
    private string _password;
    private PushAgentState _state;
    private readonly RemotePushConnectionLogic _remotePushConnectionLogic;
    private readonly List<PushTransmitter> _transmitLogics = new List<PushTransmitter>();
    /// <summary>
    /// Time slept in InitState before a new connect.
    /// </summary>
    private int _waitPeriod = connectionTimeoutMs;
    readonly PushChannelDefinition pushDef;

    /// <summary>
    /// Идентификатор передаваемого канала
    /// </summary>
    public Guid ChannelId
    {
        get { return _channelId; }
    }

    /// <summary>
    /// ctor
    /// </summary>
    public PushAgent(string name, string address, string login, string password, SecChannel secChannel) :
        base(name, true)
    {   
        //проинициализируем данные
        var adressAndPort = address.Split(':');
        // Address must be "host:port"; without a colon or with a non-numeric port the constructor
        // throws.
        var url = adressAndPort[0];
        var port = int.Parse(adressAndPort[1]);
        _login = login;
        _password = password;
        _channelId = secChannel.Id;
        _state = PushAgentState.InitState;
        _remotePushConnectionLogic = new RemotePushConnectionLogic();
        UpdateCloudConnectionAddress(url, port);

        // All four stream types must exist in StreamsSettings, otherwise the indexer throws here.
        pushDef = new PushChannelDefinition
        {
            ChannelId = secChannel.Id,
            ChannelName = secChannel.Name,
            UseAlternativeStream = secChannel.UseAlternativeStream,
            Login = secChannel.Login,
            Password = secChannel.Password,
            DevTypeId = secChannel.DevTypeId,
            PushDeviceChannel = true,
            MainStreamFormat = secChannel.StreamsSettings[Gardalor.StreamTypes.Main].Parameters.StreamFormat,
            AltStreamFormat = secChannel.StreamsSettings[Gardalor.StreamTypes.Extra].Parameters.StreamFormat,
            SecondAltStreamFormat = secChannel.StreamsSettings[Gardalor.StreamTypes.Extra2].Parameters.StreamFormat,
            ThirdAltStreamFormat = secChannel.StreamsSettings[Gardalor.StreamTypes.Extra3].Parameters.StreamFormat
        };
    }

    protected override void RefreshChannels()
    {   
        //логика конечного автомата
        switch (_state)
        {
                //очищаем все что нужно для возобновления работы
            case PushAgentState.InitState:
                    // InitState stops any previous transmitter and connection so every reconnect
                    // starts clean.
                    ClearStateAndData();
                    System.Threading.Thread.Sleep(_waitPeriod);
                    _state = PushAgentState.ConnectState;
                break;
            case PushAgentState.ConnectState:
            {
                _remotePushConnectionLogic.Connect(ipAddress, cloudPort);
                _remotePushConnectionLogic.SendChannelId(_channelId);
                //подключаемся
                if(!_remotePushConnectionLogic.GetResponse())
                {
                    // A refused handshake sends the agent back to InitState, which waits
                    // _waitPeriod before retrying.
                    _state = PushAgentState.InitState;
                    return;
                }
                _remotePushConnectionLogic.SetFrameFormat(ConnectionState.Initialization);
                // Only CommandWaitState reads commands; everything but a redirect keeps the agent
                // there.
                _state = PushAgentState.CommandWaitState;
                
            }
                break;
            case PushAgentState.CommandWaitState:
            {
                //получаем команду - при редиректе идем на переподключение
                if (TryReceiveAndProcessCommand() == PushCommand.RedirectCommandReceived)
                {
                    _state = PushAgentState.InitState;
                }

            }
                break;
            // ClosingState does nothing, so the machine stays idle.
            case PushAgentState.ClosingState:
                break;
        }
    }

    /// <summary>
    /// Commands are four-character strings; anything else maps to UnknownCommandReceived.
    /// </summary>
    PushCommand IdentifyCommand(string commandString)
    {
        switch (commandString)
        {
                //настройки
            case "sett":
                return PushCommand.SettingsReceived;
            //climsg
            case "cnct":
                return PushCommand.ConnectCommandReceived;
            //переподключение
            case "redr":
                return PushCommand.RedirectCommandReceived;
            //повторить авторизацию на облаке
            case "auth":
                return PushCommand.ReAuthorizeCommandReceived;
            //неопознанная команда
            default:
                return PushCommand.UnknownCommandReceived;
        }
    }

    PushCommand TryReceiveAndProcessCommand()
    {
        //читаем команду из соединения
        string commandString = (string)_remotePushConnectionLogic.Receive();
        var command = IdentifyCommand(commandString);
        //в случае редиректа - обновим адрес и порт для конекта - и едем на переподключение
        if(command == PushCommand.RedirectCommandReceived)
        {
            // A redirect carries a second message with the new host; the port is kept.
            string redirectDefinition = (string)_remotePushConnectionLogic.Receive();
            UpdateCloudConnectionAddress(redirectDefinition, cloudPort);
        }
        //если перепулистовка данных облаку - акторизуемся на облаке
        if (command == PushCommand.ReAuthorizeCommandReceived)
        {
            _remotePushConnectionLogic.SendAuth(_login, _password);
            if(!_remotePushConnectionLogic.GetResponse())
            {
                // A failed re-authorization is reported as unknown so the caller stays waiting and
                // does not reconnect.
                command = PushCommand.UnknownCommandReceived;
            }                
        }
        //передаем описание пуш канала на сервер 
        if (command == PushCommand.SettingsReceived)
        {                
            _remotePushConnectionLogic.SendObject(pushDef);                
            //получаем ответ - если ошибка - помечаем команду как неопознанную
            if(!_remotePushConnectionLogic.GetResponse())
            {
                command = PushCommand.UnknownCommandReceived;
            }
        }
        //получена команда на подключение - инициализируем видеотрансляцию
        if(command == PushCommand.ConnectCommandReceived)
        {
            //принимаем
            var linkDefenitionRequest = (PushRequest)_remotePushConnectionLogic.Receive();
            // Each connect command creates a new transmitter using the current cloud address and
            // the client id from the request; every one is kept so that it is stopped on the next clear.
            var transmitLogic = new PushTransmitter(ipAddress, cloudPort, _channelId, linkDefenitionRequest.Id);
            _transmitLogics.Add(transmitLogic);
            transmitLogic.Start();
        }
        return command;
    }
             
    void UpdateCloudConnectionAddress(string ip, int port)
    {
        ipAddress = ip;
        cloudPort = port;
    }

    void ClearStateAndData()
    {
        foreach (var transmitLogic in _transmitLogics)
            transmitLogic.Stop();
        _transmitLogics.Clear();
        //останавливаем соединение перед следующим коннектом
        _remotePushConnectionLogic.Stop();
    }

    public override void Stop()
    {
        //очищаем все
        base.Stop();
        // base.Stop runs first so the state machine halts before the connection and transmitter
        // are released.
        ClearStateAndData();
    }

}
