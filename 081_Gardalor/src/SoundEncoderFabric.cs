/*
 * Caches one OutputSoundSender per client id, each wrapping an encoder that the wrapped
 * ISoundEncoderFabric builds from the channel's output codec. The codec comes from the device
 * type's registration data, or from the camera's connection parameters when that data holds a
 * dynamic codec. A timer is armed while senders exist and periodically releases senders that
 * TimeoutHelper judges to have stopped sending. The cache and the timer's start and stop are
 * changed only under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.AV.Registration;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.MP4;
using Gardalor.RealTimeAudioChunksProviding;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.AdaptersV3.V3;
using Gardalor.Sound;
using Gardalor.Utils;

internal class SoundEncoderFabric
	{
	/// <summary>
	/// Disarmed at construction; armed when a sender is added and disarmed when the last one is
	/// removed.
	/// </summary>
	private readonly System.Threading.Timer _cleanupTimer;
	private readonly Gardalor.Sound.ISoundEncoderFabric _soundEncoderFabric;
	private readonly System.Collections.Generic.Dictionary<System.Guid, OutputSoundSender> _outputSoundSenders = new System.Collections.Generic.Dictionary<System.Guid, OutputSoundSender>();
	private readonly object _syncRoot = new object();

	internal SoundEncoderFabric(Gardalor.Sound.ISoundEncoderFabric soundEncoderFabric)
		{
		_soundEncoderFabric = soundEncoderFabric;
		// The instance is passed as timer state so the static callback can reach it.
		_cleanupTimer = new System.Threading.Timer(CleanupTimerCallback, this, System.TimeSpan.FromMilliseconds(500.0), System.TimeSpan.FromSeconds(10.0));

		// Stops the timer created just above, so no check runs before the first sender exists.
		StopCleanupTimer();
		}

	public OutputSoundSender GetClientSoundSender(System.Guid clientId, Gardalor.Config.SecChannel chDef)
		{
		// Looks up under the lock, but the codec lookup and encoder creation below run outside it,
		// so two calls for the same client may both build a sender; the later one releases its
		// encoder and returns the earlier.
		lock (_syncRoot)
			{
			OutputSoundSender result;
			if (_outputSoundSenders.TryGetValue(clientId, out result))
				return result;
			}

		Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec outputSoundCodec;
		// A dynamic codec from registration data is replaced by one derived from the camera.
		if (!TryGetOutputSoundCodecFromDeviceRegInfo(chDef, out outputSoundCodec))
			outputSoundCodec = GetOutputSoundCodecFromCamera(chDef);

		OutputSoundSender newSender = new OutputSoundSender(_soundEncoderFabric.CreateFrom(outputSoundCodec), chDef.Id);

		lock (_syncRoot)
			{
			OutputSoundSender existing;
			if (_outputSoundSenders.TryGetValue(clientId, out existing))
				{
				newSender.ReleaseEncoder();
				return existing;
				}

			_outputSoundSenders[clientId] = newSender;

			// Each new sender restarts the schedule: first check after 500 ms, then every 10 s.
			StartCleanupTimer();
			}

		return newSender;
		}

	/// <summary>
	/// Throws KeyNotFoundException for an unknown client. The encoder is released before the entry
	/// is dropped. The lock is re-entrant, so the cleanup handler can call this while holding it.
	/// </summary>
	public void RemoveSender(System.Guid clientId)
		{
			lock (_syncRoot)
			{
				_outputSoundSenders[clientId].ReleaseEncoder();
				_outputSoundSenders.Remove(clientId);

				if (_outputSoundSenders.Count == 0)
					StopCleanupTimer();
			}
		}

	private void StartCleanupTimer()
		{
		System.TimeSpan dueTime = System.TimeSpan.FromMilliseconds(500D);
		System.TimeSpan period = System.TimeSpan.FromSeconds(10D);
		_cleanupTimer.Change(dueTime, period);
		}

	private void StopCleanupTimer()
		{
		// A -1 ms due time and period disables the timer.
		System.TimeSpan dueTime = System.TimeSpan.FromMilliseconds(-1.0);
		_cleanupTimer.Change(dueTime, dueTime);
		}

	private void CleanupTimerHandler()
		{
		lock (_syncRoot)
			{
			System.Collections.Generic.Dictionary<System.Guid, OutputSoundSender> keyValuePairs = _outputSoundSenders;
			// Dead ids are collected first because RemoveSender changes the dictionary, which
			// would break the enumeration.
			System.Collections.Generic.List<System.Guid> guids = new System.Collections.Generic.List<System.Guid>();
			foreach (System.Guid guid in keyValuePairs.Keys)
				{
					var value = keyValuePairs[guid];

					// Each sender's last send time is checked against the current UTC time with a
					// 5000 limit.
					bool isDead = TimeoutHelper.IsNoTimeKeepAlive(System.DateTime.UtcNow, value.LastSendTimeUtc, 5000d, true);

					if (isDead) guids.Add(guid);
				}

			foreach (System.Guid guid in guids)
				RemoveSender(guid);
			return;
			}
		}

	/// <summary>
	/// Пытается получить кодек вывода звука из регистрационных данных типа устройства.
	/// Если для типа устройства кодек определяется динамически, возвращается false.
	/// </summary>
	/// <param name="chDef">Данные о камере.</param>
	/// <param name="outputSoundCodec">Кодек вывода звука из регистрационных данных типа устройства.</param>
	private static bool TryGetOutputSoundCodecFromDeviceRegInfo(Gardalor.Config.SecChannel chDef, out Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec outputSoundCodec)
		{
		Gardalor.IpDevices.Registration.DevType_RegInfo devType = AnalystSource.GetInstance().DevType_RegInfoList[chDef.DevTypeId];
		outputSoundCodec = devType.SupportedOutputSoundCodec;
		return !(outputSoundCodec is Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec);
		}

	/// <summary>
	/// Возвращает кодек вывода звука, полученный по параметрам подключения камеры.
	/// </summary>
	private static Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec GetOutputSoundCodecFromCamera(Gardalor.Config.SecChannel chDef)
		{
		DevType_RegInfo devType = AnalystSource.GetInstance().DevType_RegInfoList[chDef.DevTypeId];

		ConnectionParameters connectionParameters = chDef.ExtractConnectionParameters();

		return devType.GetOutputSoundCodec(connectionParameters);
		}

	/// <summary>
	/// Casts the timer state back to the owning instance.
	/// </summary>
	private static void CleanupTimerCallback(object c)
		{
		((SoundEncoderFabric) c).CleanupTimerHandler();
		}
	}
