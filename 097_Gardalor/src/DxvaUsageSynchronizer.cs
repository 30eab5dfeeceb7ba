/*
 * Shares each process's GPU decoding usage through a named shared memory buffer, so a process can
 * learn what others on the same device consume. SyncClientsInfo takes a global named mutex, sums
 * the other live entries for this device, then rewrites the list with its own fresh entry. Entries
 * are a serialized list of DxvaUsedInfo. Those older than the timeout are left out of sums and
 * dropped on the next write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using QuabeTec.DecodingServer.ClientSide.Dxva;
using Gardalor.Util;

internal class DxvaUsageSynchronizer
{
	/// <summary>
	/// This is the largest serialized client list that will be written, and also the shared
	/// region's payload capacity.
	/// </summary>
	private const int MaxSharedDataSize = 204800;
	private const int ClientInfoTimeoutMs = 30000;
	private readonly Guid _deviceId;
	private readonly SharedMemoryBuffer _sharedBuffer;
	/// <summary>
	/// The id is new for each instance, which is how this instance's own entry is told apart from
	/// the others.
	/// </summary>
	private readonly Guid _clientId = Guid.NewGuid();

	public DxvaUsageSynchronizer(Guid deviceId)
	{
		_deviceId = deviceId;
		_sharedBuffer = new SharedMemoryBuffer("SharedDxvaInfoFile", MaxSharedDataSize);
	}

	public void SyncClientsInfo(double megapixelsPerSecond, int gpuChannels, out double otherMegapixelsPerSecond, out int otherGpuChannels)
	{
		otherGpuChannels = 0;
		otherMegapixelsPerSecond = 0.0;
		try
		{
			var lockTaken = false;
			using (var mutex = new Mutex(false, "Global\\SharedDxvaInfoMutex"))
			{
				try
				{
					// If the lock is not taken within one second, the method returns and both
					// outputs stay zero.
					lockTaken = mutex.WaitOne(TimeSpan.FromSeconds(1.0), exitContext: false);
					if (!lockTaken)
					{
						return;
					}

					// Other usage is read before publishing, so the sum never includes the entry
					// about to be written.
					GetOtherClientsUsage(out otherMegapixelsPerSecond, out otherGpuChannels);
					PublishOwnUsage(megapixelsPerSecond, gpuChannels);
				}
				finally
				{
					if (lockTaken)
					{
						mutex.ReleaseMutex();
					}
				}
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "Ошибка при синхронизации Dxva->SyncClientsInfo");
		}
	}

	private void GetOtherClientsUsage(out double megapixelsPerSecond, out int gpuChannels)
	{
		megapixelsPerSecond = 0.0;
		gpuChannels = 0;
		var clientsInfo = GetAllClientsInfo();
		if (!clientsInfo.Any())
		{
			return;
		}

		// Only entries from other clients on the same device and younger than 30 seconds are
		// summed. An entry aged exactly 30000 ms is not counted here, yet it survives the removal
		// in PublishOwnUsage.
		foreach (var info in clientsInfo.Where(info => info.ClientId != _clientId).Where(info => info.DeviceIdentifier == _deviceId).Where(info => FrameRateHelper.GetElapsedMilliseconds(info.CreationTimeUtc) < ClientInfoTimeoutMs).ToList())
		{
			megapixelsPerSecond += info.MegapixelsPerSecond;
			gpuChannels += info.GpuChannels;
		}
	}

	private void PublishOwnUsage(double megapixelsPerSecond, int gpuChannels)
	{
		var clientsInfo = GetAllClientsInfo();
		// The previous own entry and stale entries are removed, so each client keeps at most one
		// entry.
		clientsInfo.RemoveAll((DxvaUsedInfo info) => info.ClientId == _clientId || FrameRateHelper.GetElapsedMilliseconds(info.CreationTimeUtc) > ClientInfoTimeoutMs);
		var ownInfo = new DxvaUsedInfo(_clientId, _deviceId, megapixelsPerSecond, gpuChannels);
		clientsInfo.Add(ownInfo);
		var data = BinarySerializer.Serialize(clientsInfo);
		// When the list grows past the buffer size, nothing is written and the old contents
		// remain.
		if (data.Length > MaxSharedDataSize)
		{
			return;
		}

		_sharedBuffer.WritePayload(data);
	}

	private List<DxvaUsedInfo> GetAllClientsInfo()
	{
		List<DxvaUsedInfo> clientsInfo = null;
		try
		{
			var data = _sharedBuffer.ReadPayload();
			if (data != null)
			{
				clientsInfo = BinarySerializer.Deserialize<List<DxvaUsedInfo>>(data);
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "Ошибка при синхронизации Dxva->GetAllClientsInfo");
		}

		// A missing or unreadable payload gives an empty list, never null.
		return clientsInfo ?? new List<DxvaUsedInfo>();
	}
}
