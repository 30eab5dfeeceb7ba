/*
 * Encodes raw PCM sound and forwards the encoded frames to a channel's real-time render, with one
 * ClientSoundSender per client held in SoundSenderPool. The pool creates a sender on the first
 * request for a client. A timer sweeps every 10 seconds for senders whose last send fails the 5000
 * timeout check, and it disposes their encoders. The timer runs only while the pool holds at least
 * one sender, and all dictionary access goes through one lock object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Sound;
using Gardalor.Util;

class ClientSoundSender
{
	/// <summary>
	/// Incoming bytes are taken as 16-bit mono PCM at 8000 samples per second.
	/// </summary>
	private const int SampleRate = 8000;
	private const int BitsPerSample = 16;
	private const int ChannelsCount = 1;

	private readonly SoundEncoder _soundEncoder;
	private readonly Guid _clientId;
	private DateTime _lastSendTime = DateTime.UtcNow;

	public ClientSoundSender(ISoundEncoderFabric soundEncoderFabric, SecChannel chDef)
	{
		_clientId = chDef.Id;
		_soundEncoder = CreateSoundEncoder(soundEncoderFabric, chDef);
	}

	public DateTime LastSentUtc
	{
		get
		{
			return _lastSendTime;
		}
	}

	public void SendPcm(byte[] soundStream)
	{
		DelayMaker delayMaker = null;

		var pcmStream = new RawPCMFrame(soundStream.ToReferencedBytes(), SampleRate, BitsPerSample, ChannelsCount, GBitOrder.NotDefined)
			{
				TimeStamp = DateTime.UtcNow,
			};

		var soundFrames = _soundEncoder.Encode(pcmStream);
		if(soundFrames == null)
			return;

		// Pacing applies only when one call yields several frames, so they are spaced by the
		// encoder's portion length instead of being sent in a burst.
		if(soundFrames.Length > 1)
			delayMaker = new DelayMaker(_soundEncoder.GetPortionLengthMs());

		if(delayMaker != null)
		{
			// The milliseconds already spent encoding are passed to the delay maker before the
			// first frame goes out.
			var timeFromFrameIMade = (int)(DateTime.UtcNow - pcmStream.TimeStamp).TotalMilliseconds;
			delayMaker.SetIdleIntervalMs(timeFromFrameIMade);
		}

		var rtRender = ServerContext.GetServerRealTimeCameraChannel(_clientId);

		foreach(var soundFrame in soundFrames)
		{
			// Each frame is restamped at send time, which replaces the stamp it got from encoding.
			soundFrame.TimeStamp = DateTime.UtcNow;
			rtRender.SendSound(soundFrame);

			if(delayMaker != null)
				delayMaker.InsertDelay();
		}

		// Only a call that reaches the send loop refreshes this stamp, and a null encoder result
		// leaves it unchanged, so a sender fed only input that encodes to null ages out of the
		// pool.
		_lastSendTime = DateTime.UtcNow;
	}

	private SoundEncoder CreateSoundEncoder(ISoundEncoderFabric soundEncoderFabric, SecChannel chDef)
	{
		// The codec comes from the device type registered for the channel's DevTypeId.
		OutputSoundCodec codecDef = PluginFactory.GetDeviceRegistry().DevTypes[chDef.DevTypeId].SupportedOutputSoundCodec;
		return soundEncoderFabric.CreateFrom(codecDef);
	}

	public void ReleaseEncoder()
	{
		_soundEncoder.Dispose();
	}
}

class SoundSenderPool
{
	private readonly Timer _timer;
	private readonly ISoundEncoderFabric _soundEncoderFabric;
	private readonly Dictionary<Guid, ClientSoundSender> _senders = new Dictionary<Guid, ClientSoundSender>();
	private readonly object _sectok = new object();

	internal SoundSenderPool(ISoundEncoderFabric soundEncoderFabric)
	{
		_soundEncoderFabric = soundEncoderFabric;
		_timer = new Timer(OnArchiveGarbageCollect, this, TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(10));
		// The timer is created armed and is disarmed at once, so it stays idle until the first
		// sender is added.
		StopTimer();
	}

	public ClientSoundSender GetClientSoundSender(Guid clientId, SecChannel chDef)
	{
		lock(_sectok)
		{
			ClientSoundSender rslt;
			if(_senders.TryGetValue(clientId, out rslt))
				return rslt;

			rslt = new ClientSoundSender(_soundEncoderFabric, chDef);
			_senders[clientId] = rslt;

			StartTimer();

			return rslt;
		}
	}

	public void RemoveClientSoundSender(Guid clientId)
	{
		lock(_sectok)
		{
			// A clientId that is not in the pool throws KeyNotFoundException here.
			_senders[clientId].ReleaseEncoder();
			_senders.Remove(clientId);

			if(_senders.Count == 0)
				StopTimer();
		}
	}

	private void StartTimer()
	{
		var delay = TimeSpan.FromMilliseconds(500);
		var interval = TimeSpan.FromSeconds(10);
		_timer.Change(delay, interval);
	}

	private void StopTimer()
	{
		// A value of -1 ms disables both the first callback and the repeats.
		var dontStart = TimeSpan.FromMilliseconds(-1);
		_timer.Change(dontStart, dontStart);
	}

	private static void OnArchiveGarbageCollect(object state)
	{
		((SoundSenderPool)state).OnArchiveGarbageCollect();
	}

	private void OnArchiveGarbageCollect()
	{
		lock(_sectok)
		{
			// Expired ids are gathered first and removed after the loop, because removing from the
			// dictionary while enumerating its keys would throw. The lock taken again inside
			// RemoveClientSoundSender is re-entered on the same thread.
			var senders = _senders;
			var removeList = new List<Guid>();

			foreach(var clientId in senders.Keys)
			{
				var sender = senders[clientId];
				
				if(TimeHelper.HasTimeoutOccured(DateTime.UtcNow, sender.LastSentUtc, 5000, true))
					removeList.Add(clientId);
			}

			foreach(var clientId in removeList)
				RemoveClientSoundSender(clientId);
		}
	}
}
