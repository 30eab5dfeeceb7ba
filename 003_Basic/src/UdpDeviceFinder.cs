/*
 * Runs a background search for devices that answer over UDP, while subclasses open the channel,
 * supply and send the search packet, and parse each reply. StartSearch launches the loop thread,
 * and StopSearch calls the OnSearchStopping hook, closes the client, then aborts and joins the
 * thread. Each round sends one request, reads replies until a receive times out or no more data is
 * queued, and reports every parsed device through DeviceFound. It then sleeps before the next
 * round.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor.IpDevices.Discovery;

public abstract class UdpDeviceFinder : IDeviceFinder
{
    protected UdpClient Client;
    private Thread _discoverThread;

    /// <summary>
    /// Pause in milliseconds between search rounds, passed to ThreadHelper.Sleep after each round.
    /// </summary>
    private const int _socketTimeoutInterval = 300;

    public override void StartSearch()
    {
        _discoverThread = ThreadFactory.StartBackgroundThread("CustomDeviceFinder", DiscoverThread);
    }

    public override void StopSearch()
    {
        try
        {
            OnSearchStopping();
        }
        catch (Exception ex)
        {
            ErrorLogger.Exception(ex, LogSource);
        }
        finally
        {
            // Closing the client makes a Receive blocked in the loop thread end with an exception.
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }
            ThreadHelper.Abort(_discoverThread);
            // Waits at most 15 seconds for the loop thread to end, and the result of Join is not
            // checked.
            _discoverThread.Join(15000);
            _discoverThread = null;
        }
    }

    protected virtual void OnSearchStopping() { }

    private void DiscoverThread()
    {
        try
        {
            OpenChannel();
            // Receive overwrites this endpoint with each reply's sender, so ParseAnswer gets the
            // address the answer came from.
            var ep = new IPEndPoint(IPAddress.Any, 0);

            while (true)
            {
                try
                {
                    SendRequest(SearchMessage);

                    // After the first reply, reading goes on only while data is already queued, so
                    // one round can collect several answers.
                    do
                    {
                        byte[] receivedBytes;
                        try
                        {
                            receivedBytes = Client.Receive(ref ep);
                        }
                        catch (SocketException ex)
                        {
                            // A timeout only ends this round's reading, while other socket errors
                            // reach the round's catch, are logged, and the loop resumes after the
                            // sleep.
                            if (ex.SocketErrorCode == SocketError.TimedOut)
                                break;
                            throw;
                        }

                        // A reply whose parsing throws is logged and skipped, but
                        // OutOfMemoryException passes the round's handler and ends the loop at the
                        // outermost catch.
                        DeviceInformation deviceInfo = null;
                        try
                        {
                            deviceInfo = ParseAnswer(ep, receivedBytes);
                        }
                        catch (OutOfMemoryException) { throw; }
                        catch (Exception exParse)
                        {
                            ErrorLogger.Exception(exParse, LogSource + ": не удалось распарсить ответ.");
                        }
                        if (deviceInfo != null)
                            DeviceFound(deviceInfo);
                    } while (Client.Available > 0);
                }
                catch (OutOfMemoryException) { throw; }
                catch (Exception ex)
                {
                    ErrorLogger.Exception(ex, LogSource);
                }
                ThreadHelper.Sleep(_socketTimeoutInterval);
            }
        }
        catch (Exception ex)
        {
            // Reached when OpenChannel fails or an OutOfMemoryException escapes, after which the
            // thread ends.
            ErrorLogger.Exception(ex, LogSource);
        }
    }

    protected abstract void OpenChannel();
    protected abstract DeviceInformation ParseAnswer(IPEndPoint ep, byte[] bytes);
    protected abstract byte[] SearchMessage { get; }
    protected abstract string LogSource { get; }
    protected abstract void SendRequest(byte[] packet);
}
