using DeviceFinderBase = FinderBase;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Gardalor.IpDevices.Discovery
{
	/// <summary>Абстрактный класс для поиска и отбора устройств определённого типа.</summary>
	public abstract class UdpDeviceFinderBase : DeviceFinderBase
	{
		/// <summary>UDP-клиент.</summary>
		protected UdpClient udpClient;
		private Thread searchThread;
		/// <summary>
		/// Pause between search rounds, in milliseconds.
		/// </summary>
		private const int RetryDelayMs = 300;

		/// <summary>Настройка клиента перед началом поиска в отдельном потоке.</summary>
		protected abstract void OnSearchStarting();

		/// <summary>Обработка полученного пакета.</summary>
		/// <param name="remoteEP">IP-данные отправителя.</param>
		/// <param name="packet">UDP-пакет (содержимое дейтаграммы).</param>
		protected abstract DeviceInformation ParseResponse(IPEndPoint remoteEP, byte[] packet);

		/// <summary>Бинарные данные пакета, который будет отправлен при поиске.</summary>
		protected abstract byte[] SearchPayload { get; }

		/// <summary>Типовое название API устройства.</summary>
		protected abstract string ServiceName { get; }

		/// <summary>
		/// Called on the search thread at the start of every round; it uses udpClient, which
		/// OnSearchStarting must have created.
		/// </summary>
		protected abstract void SendPayload(byte[] payload);

		public override void StartSearch()
		{
			searchThread = ThreadFactory.Create(
				"CustomDeviceFinder", SearchLoop);
			searchThread.Start();
		}

		public override void StopSearch()
		{
			try
			{
				OnSearchStopping();
			}
			catch (Exception ex)
			{
				Logger.WriteExceptionInfo(ex, ServiceName);
			}
			finally
			{
				// The client is closed first: a Receive waiting on it ends, and so does the loop; only a
				// thread still running after the wait is stopped (Mono never ends a Join on a thread
				// aborted in a socket call).
				if (udpClient != null)
					udpClient.Close();
				if (!searchThread.Join(15000))
					ThreadHelper.StopThread(searchThread);
				searchThread = null;
				udpClient = null;
			}
		}

		/// <summary>Действия перед остановкой поиска.</summary>
		protected virtual void OnSearchStopping()
		{
		}

		private void SearchLoop()
		{
			try
			{
				OnSearchStarting();
				// Reused for every Receive, which overwrites it with each sender's address.
				var remoteEP = new IPEndPoint(IPAddress.Any, 0);
				while (udpClient?.Client != null)
				{
					try
					{
						SendPayload(SearchPayload);
						while (true)
						{
							byte[] packet;
							try
							{
								// Returns on a timeout only if OnSearchStarting set
								// ReceiveTimeout; otherwise this blocks until a packet arrives or
								// the socket closes.
								packet = udpClient.Receive(ref remoteEP);
							}
							catch (SocketException ex)
							{
								// A closed socket also throws here; that is treated as the end of
								// the round, not as an error.
								var isClosing = udpClient?.Client == null;
								if (ex.SocketErrorCode == SocketError.TimedOut || isClosing)
									break;
								throw;
							}
							DeviceInformation di = null;
							try
							{
								di = ParseResponse(remoteEP, packet);
							}
							catch (OutOfMemoryException)
							{
								// Out-of-memory is rethrown; any other parse failure skips only
								// this packet.
								throw;
							}
							catch (Exception ex)
							{
                                Logger.WriteExceptionInfo(ex, ServiceName + ": не удалось распарсить ответ.");
							}
                            if (di != null)
							    OnDeviceFound(di);
							// Stops after the queue is empty, so the next search packet is sent
							// without waiting for the timeout.
							if (udpClient.Available <= 0)
								break;
						}
					}
					catch (OutOfMemoryException)
					{
						throw;
					}
					catch (Exception ex)
					{
						Logger.WriteExceptionInfo(ex, ServiceName);
					}
					// Also slows the retry after an error, so a failing socket does not cause a
					// busy loop.
					ThreadHelper.SleepSafely(RetryDelayMs);
				}
			}
			catch (Exception ex)
			{
                Logger.WriteExceptionInfo(ex, ServiceName);
			}
		}
	}
}
