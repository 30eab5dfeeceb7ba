/*
 * Drives one channel's push connection as a state machine in which each AdvanceState call performs
 * a single step over the shared PushClient and the current _host and _port. The cycle runs from
 * begin (tear down, then pause) to connect (connect, identify, send Auth) and then to reading
 * server lines. An Auth or Settings answer is met with the login or the channel definition, and a
 * Connected answer starts a PushStreamWorker toward the same host and port. A Redirect answer
 * swaps the host and restarts the cycle, and a closed connection at any check also returns to the
 * begin state.
 */
using System;
using System.Threading;
using Gardalor.ClientServer.Push;
using Gardalor.Config;

public class PushChannelAgent : MulticastServerBase
{
	const int _threadIdleTime = 500;

	string _host;
	int _port;

	public Guid ChannelId => _channelId;
	private readonly Guid _channelId;
	private readonly string _login;
	private readonly string _password;

	private PushAgentState _agentState;
	private readonly PushClient _serverConnection;

	private PushStreamWorker _udpSender;
	private readonly PushChannelDefinition _pushChannel;

	/// <summary>
	/// Pause taken in the begin state before each reconnect attempt.
	/// </summary>
	private int _idleTime = _threadIdleTime;

	public PushChannelAgent(string name, string address, string login, string password, SecChannel secChannel)
		: base(name, true)
	{
		// The address must be "host:port": for "relay:7000" the host is "relay" and the port is
		// 7000, while an address with no colon or a non-numeric port throws here.
		var parts = address.Split(':');
		var serverHost = parts[0];
		var serverPort = Int32.Parse(parts[1]);

		_login = login;
		_password = password;

		_channelId = secChannel.Id;

		_agentState = PushAgentState.BeginConnectionState;

		_serverConnection = new PushClient();

		SetHostAndPort(serverHost, serverPort);

		_pushChannel = new PushChannelDefinition()
				{
					ChannelId = secChannel.Id,
					ChannelName = secChannel.Name,
					UseAlternativeStream = secChannel.UseAlternativeStream,
					Login = secChannel.Login,
					Password = secChannel.Password,
					DevTypeId = secChannel.DevTypeId,
					PushDeviceChannel = true,
					MainStreamFormat = secChannel.MainStreamSettings.StreamFormat,
					AltStreamFormat = secChannel.AlternativeStreamSettings.StreamFormat
				};
	}

	protected override void AdvanceState()
	{
		switch(_agentState)
		{
			case PushAgentState.BeginConnectionState:
				// The old stream worker and the connection are stopped first, so a retry never
				// keeps a sender aimed at the previous server.
				DestroyUdpSender();

				Thread.Sleep(_idleTime);

				_agentState = PushAgentState.ConnectState;
				break;

			case PushAgentState.ConnectState:
			{
				_serverConnection.Connect(_host, _port);
				_serverConnection.Identify(_channelId);

				// A failed connect goes back to the begin state, so the next attempt again waits
				// the idle time.
				if(!_serverConnection.IsOpen())
				{
					_agentState = PushAgentState.BeginConnectionState;
					break;
				}

				_serverConnection.Send(ConnectionState.Auth);
				_agentState = PushAgentState.ParseAuthResponse;

				break;
			}
			case PushAgentState.ParseAuthResponse:
			{
				// A redirect or a closed connection forces a reconnect; any other answer keeps this
				// state and the next pass reads the next server line.
				if(ParseServerAnswer() == PushCommand.Redirect || !_serverConnection.IsOpen())
					_agentState = PushAgentState.BeginConnectionState;
				break;
			}
		}
	}

	private PushCommand ParseAuthCommand(string header)
	{
		switch(header)
		{
			case "sett":
				return PushCommand.Settings;
			case "cnct":
				return PushCommand.Connected;
			case "redr":
				return PushCommand.Redirect;
			case "auth":
				return PushCommand.Auth;
		}

		return PushCommand.Unknown;
	}

	private PushCommand ParseServerAnswer()
	{
		var firstLine = (string)_serverConnection.ReadLine();
		var command = ParseAuthCommand(firstLine);

		// The line after a redirect header is the new host, and the port is kept, so a redirect
		// moves only to another host on the same port.
		if(command == PushCommand.Redirect)
		{
			var addr = (string)_serverConnection.ReadLine();
			SetHostAndPort(addr, _port);
		}

		// If sending the credentials or the settings closes the connection, the answer is reported
		// as Unknown, and the caller's open check then forces the reconnect.
		if(command == PushCommand.Auth)
		{
				_serverConnection.PassLogin(_login, _password);
				if(!_serverConnection.IsOpen())
					command = PushCommand.Unknown;
		}

		if(command == PushCommand.Settings)
		{
			_serverConnection.SendXmlSettings(_pushChannel);
			if(!_serverConnection.IsOpen())
				command = PushCommand.Unknown;
		}

		if(command == PushCommand.Connected)
		{
			// After the Connected header, the next line is read as a PushRequest, and its Id is
			// handed to the new worker.
			var request = (PushRequest)_serverConnection.ReadLine();
			_udpSender = new PushStreamWorker(_host, _port, _channelId, request.Id);
			_udpSender.Start();
		}


		return command;
	}


	private void SetHostAndPort(string host, int port)
	{
		_host = host;
		_port = port;
	}

	private void DestroyUdpSender()
	{
		if(_udpSender != null)
			_udpSender.Stop();

		_serverConnection.Stop();
	}

	/// <summary>
	/// Stopping the agent tears down both the stream worker and the server connection.
	/// </summary>
	public override void OnStopped()
	{
		base.OnStopped();
		DestroyUdpSender();
	}
}
