/*
 * Runs a repeating UDP discovery loop on a worker thread. StartSearch launches SearchLoop, which
 * has the subclass create the socket and then, each cycle, send the probe, read replies while data
 * is pending, parse each reply and raise any device found. StopSearch runs the OnStopping hook,
 * stops and joins the worker, then closes and clears Udp, the client shared by the loop and the
 * stop path. Subclasses supply socket creation, probe bytes, sending and parsing.
 */
using Gardalor.IpDevices.Discovery;
using Macroscop;
using System;
using System.Net;
using System.Net.Sockets;

public abstract class UdpDeviceSearcher : FinderBase
{
    protected UdpClient Udp;
    WorkerThread _worker;

    /// <summary>
    /// Pause after each probe cycle, so cycles repeat every 300 ms plus the time spent receiving.
    /// </summary>
    const int SearchIntervalMs = 300;

    protected abstract void CreateClient();
    protected abstract DeviceInformation ParseResponse(IPEndPoint p0, byte[] p1);

    protected abstract byte[] ProbeMessage { get; }
    protected abstract string DeviceName { get; }
    protected abstract void SendPacket(byte[] p0);

    public override void StartSearch()
    {
        _worker = WorkerThread.Start(new ListenHandler(SearchLoop), "CustomDeviceFinder");
    }

    public override void StopSearch()
    {
        try
        {
            OnStopping();
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, DeviceName);
        }
        finally
        {
            // The socket is closed only after the worker is joined for up to 15 s, so it is
            // usually not closed while the loop is still using it.
            _worker.Stop();
            _worker.JoinWithTimeout(15000);
            _worker = null;
            if (Udp != null)
            {
                Udp.Close();
                Udp = null;
            }
        }
    }

    protected virtual void OnStopping()
    {
    }

    void SearchLoop(ThreadContext context)
    {
        try
        {
            CreateClient();
            var remote = new IPEndPoint(IPAddress.Any, 0);
            var token = context.Token;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    SendPacket(ProbeMessage);

                    // The first Receive waits for a reply even if none is queued; later passes
                    // repeat only while bytes are already waiting, so one cycle reads the burst of
                    // replies to one probe.
                    do
                    {
                        byte[] response;
                        try
                        {
                            response = Udp.Receive(ref remote);
                        }
                        catch (SocketException socketException)
                        {
                            // A timeout or a closed client ends this cycle's reads quietly; other
                            // socket errors go to the cycle handler, which logs them and carries
                            // on with the next cycle.
                            if (socketException.SocketErrorCode == SocketError.TimedOut
                                || Udp?.Client == null)
                            {
                                break;
                            }
                            throw;
                        }

                        var device = default(DeviceInformation);

                        try
                        {
                            device = ParseResponse(remote, response);
                        }
                        catch (OutOfMemoryException)
                        {
                            throw;
                        }
                        catch (Exception parseException)
                        {
                            // After a parse failure, device stays null, so that reply is skipped
                            // and reading goes on.
                            LogFacade.LogExceptionMessage(parseException, DeviceName + ": не удалось распарсить ответ.");
                        }

                        if (device != null)
                        {
                            RaiseDeviceFound(device);
                        }
                    }
                    while (Udp.Available > 0);
                }
                catch (OutOfMemoryException)
                {
                    // Rethrowing here lets OutOfMemoryException reach the outer handler, which
                    // logs it and ends the thread instead of retrying.
                    throw;
                }
                catch (Exception cycleException)
                {
                    LogFacade.LogExceptionMessage(cycleException, DeviceName);
                }

                WorkerThread.SleepSafely(SearchIntervalMs);
            }
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, DeviceName);
        }
    }
}
