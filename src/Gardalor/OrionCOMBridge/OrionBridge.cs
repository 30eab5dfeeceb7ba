/*
 * Connects to a COM server identified by a fixed class id, receives its events and sends datagrams
 * to it. Connect creates the COM object either locally or on a named server and subscribes an
 * OrionEventSink through the object's connection point. In local mode it also starts a background
 * thread that watches a mailslot for status messages. Incoming buffers are parsed into
 * OrionDatagram objects and passed to the handlers added through OnEventReceivedHandler, while
 * Send serializes a datagram into NewEvent. Disconnect sends ClientIsClosing, unsubscribes and
 * drops the COM references; the status thread calls it, then the disconnect handlers, once the
 * server stops reporting.
 */
using System;
using System.Threading;
using Gardalor.OrionCOMPacket;
using Gardalor.MacroscopOrionBridge;
using Gardalor.Util;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;

namespace Gardalor.OrionCOMBridge
{
    #region Data types
    /// <summary>
    /// Callback with no arguments, raised after the status checker has disconnected the bridge.
    /// </summary>
    public delegate void OrionEventHandler();
    #endregion

    /// <summary>
    /// Receives the COM server's callbacks and turns each raw buffer into an OrionDatagram.
    /// </summary>
    internal class OrionEventSink : IOrionEvent
    {
        public event OrionEventRecvHandler eventHandler;

        #region IOrionEvent Members
        public void OnCommVideoCl(object Data)
        {
            // The lock serializes callbacks on this sink so handlers get one datagram at a time.
            // Data must be a byte array or the cast throws.
            lock (this)
            {
                OrionDatagram datagram = OrionDatagram.OrionDatagramFromArray((byte[])Data);
                eventHandler?.Invoke(datagram);
            }
        }
        #endregion
    }

    public class OrionBridge
    {
        #region Singleton
        /// <summary>
        /// Disconnect sends its closing datagram through this static instance rather than through
        /// this object, so the instance must be assigned before Disconnect runs.
        /// </summary>
        public static OrionBridge Instance = null;
        #endregion

        /// <summary>
        /// Parsed from the text of mailslot messages. Unknown also covers an empty slot and a
        /// reader that failed to connect.
        /// </summary>
        private enum OrionServerStatus
        {
            [Description("Неизвестно")] Unknown,
            [Description("Запущен")]    Started,
            [Description("Работает")]   Alive,
            [Description("Закрыт")]     Closed
        }

        //--- Constants
        private static readonly Guid guidCoreClass = new Guid("30EB1843-5407-11D4-AA1C-00001C031E8C");
        /// <summary>
        /// Name under which the reader creates its slot, prefixed with \\.\mailslot\.
        /// </summary>
        private const string mailSlotGuid = "{C7A46140-6E17-4338-80C3-292112D00931}";

        //--- Internal data
        private IOrionCore orionCoreInterface = null;
        private OrionEventSink eventSink;
        /// <summary>
        /// Cookie returned by Advise; Unadvise needs it to remove the same subscription.
        /// </summary>
        private int eventSinkCookie;
        private MailSlotReader slotReader = null;
        private ThreadWrapper serverStatusChecker = null;
        private bool isConnected = false;
        private IConnectionPoint connectionPoint;
        private IPAddress ownIPAddress;

        public OrionBridge()
        {
            eventSink = new OrionEventSink();
            // Until OwnIPAddress is set, outgoing datagrams are stamped with the loopback address.
            ownIPAddress = IPAddress.Loopback;
        }

        /// <summary>
        /// The finalizer closes a mailslot that Disconnect has not already released.
        /// </summary>
        ~OrionBridge()
        {
            if (slotReader != null)
            {
                slotReader.Close();
            }
        }

        public IPAddress OwnIPAddress
        {
            get { return ownIPAddress; }
            set { ownIPAddress = value; }
        }

        #region Connection / disconnection
        //-------------------------------------------------------------------------
        /// <summary>
        /// Reads the Orion server status from the mailslot
        /// </summary>
        /// <returns>the last reported server status</returns>
        //-------------------------------------------------------------------------
        private OrionServerStatus GetServerStatus()
        {
            // The reader is created and connected on the first status request. A failed Connect is
            // not retried, so every later call returns Unknown until Disconnect clears slotReader.
            if (slotReader == null)
            {
                slotReader = new MailSlotReader(mailSlotGuid);
                slotReader.Connect();
            }
            if (slotReader.IsConnected)
            {
                // Reads only the next message per call. The checks test for substrings in the
                // order Closed, Alive, Started, so text containing both Closed and Alive counts as
                // Closed.
                string status = slotReader.ReadSlot();
                if (status == null)
                    return OrionServerStatus.Unknown;
                if (status.IndexOf("Closed") != -1)
                    return OrionServerStatus.Closed;
                if (status.IndexOf("Alive") != -1)
                    return OrionServerStatus.Alive;
                if (status.IndexOf("Started") != -1)
                    return OrionServerStatus.Started;
            }
            return OrionServerStatus.Unknown;
        }

        private void ServerStatusChecker(ThreadArgs threadArgs)
        {
            try
            {
                // Alive or Started resets the counter to 0, and the increment then makes it 1. The
                // loop therefore ends on Closed, or after 59 further reads with no live status
                // (about 29.5 seconds at 500 ms each); from the very start it takes 60 reads.
                for (int i = 0; i < 60; i++)
                {
                    OrionServerStatus orionStatus = GetServerStatus();
                    if (orionStatus == OrionServerStatus.Closed)
                        break;
                    else if (orionStatus == OrionServerStatus.Alive || orionStatus == OrionServerStatus.Started)
                        i = 0;

                    ThreadUtils.SleepSmart(500);
                }
                Logger.Warning("Empty MailSlot, disconnect ...");
                // Cleared before calling Disconnect so that Disconnect does not try to interrupt
                // and stop this same thread.
                serverStatusChecker = null;
                Disconnect();
                // Handlers run on this background thread, after the bridge has already
                // disconnected.
                disonnectHandler?.Invoke();
            }
            catch (ThreadAbortException) {}
            catch (Exception e) { ErrorLogger.Error(e); }
        }

        /// <summary>
        /// "Connect to Orion Server":
        /// 1. Gets COM-server ready
        /// 2. Sets set up event handler
        /// 3. Creates slot reader
        /// </summary>
        /// <returns>true if it's all good, false if it's all bad</returns>
        public bool Connect(string server)
        {
            // In local mode a live status message must already be waiting in the mailslot. Unknown
            // or Closed refuses the connection before any COM object is created.
            bool connectLocal = Settings.Instance.OrionConnectLocal;
            if (connectLocal)
            {
                OrionServerStatus orionStatus = GetServerStatus();
                if (orionStatus == OrionServerStatus.Unknown || orionStatus == OrionServerStatus.Closed)
                {
                    Logger.Warning("Error connecting to Orion: Estimated Orion Status - " + orionStatus.ToString());
                    return false;
                }
            }

            Type coreType;
            if (connectLocal)
            {
                // With false, GetTypeFromCLSID returns null instead of throwing when the class
                // cannot be resolved. The remote overload looks the class up on the named server.
                coreType = Type.GetTypeFromCLSID(guidCoreClass, false);
            }
            else
            {
                coreType = Type.GetTypeFromCLSID(guidCoreClass, server, false);
            }
            if (coreType == null)
            {
                Logger.Warning("Error connecting to Orion: Failed to get a COM object");
                return false;
            }

            try
            {
                // The object must also implement IConnectionPointContainer. Any failure in this
                // block, including the casts, returns false with isConnected still false, though
                // fields assigned before the failure keep their values.
                orionCoreInterface = (IOrionCore)Activator.CreateInstance(coreType);
                IConnectionPointContainer serverAsConnPointCont
                    = (IConnectionPointContainer)orionCoreInterface;
                Guid guidNotifyEvents = typeof(IOrionEvent).GUID;
                serverAsConnPointCont.FindConnectionPoint(ref guidNotifyEvents, out connectionPoint);
                // isConnected is set only after Advise succeeds, so Send stays inactive if the
                // subscription fails.
                connectionPoint.Advise(eventSink, out eventSinkCookie);
                isConnected = true;
            }
            catch (Exception e)
            {
                ErrorLogger.Error(e, "Error connecting to Orion");
                return false;
            }

            // The status checker runs only in local mode, so it never disconnects a remote
            // connection.
            if (connectLocal)
            serverStatusChecker = ThreadWrapper.Run(
                new ThreadWorkFunc(ServerStatusChecker),
                "Server status checker");
            
            return true;
        }

        public bool IsConnected => isConnected;

        /// <summary>
        /// Disconnect from Orion Server:
        /// 1. Sends ClientClosing packet
        /// 2. Deletes set up event handler
        /// 3. Closes COM-server
        /// 4. Calls the garbage collector.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                lock (this)
                {
                    // Returns at once when not connected, so a second call, for example from the
                    // status thread and again at shutdown, does nothing.
                    if (!isConnected)
                        return;

                    // A running checker thread is stopped first so it cannot start another
                    // Disconnect. The checker clears this field itself before it calls in.
                    if (serverStatusChecker != null)
                    {
                        serverStatusChecker.InterruptAndStop();
                        serverStatusChecker = null;
                    }
                    if (slotReader != null)
                        slotReader.Close();
                    slotReader = null;
                    Logger.Warning("Departure of the ClientIsClosing Package ...");
                    // The closing datagram is sent while isConnected is still true, because Send
                    // silently drops datagrams once it is false.
                    OrionDatagram datagram = new OrionDatagram(OrionOpcode.ClientIsClosing);
                    Instance.Send(datagram);
                    Logger.Warning("OK");
                    orionCoreInterface = null;
                    isConnected = false;

                    try
                    {
                        // Errors from Unadvise are ignored so the remaining references are still
                        // released.
                        connectionPoint.Unadvise(eventSinkCookie);
                    }
                    catch (Exception) { }

                    orionCoreInterface = null;
                    eventSink = null;
                    connectionPoint = null;
                    // Forces a garbage collection once the COM references have been dropped.
                    GC.Collect();
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Error(e);
            }
        }
        #endregion

        #region Send events
        /// <summary>
        /// Overwrites the caller's SourceAddress with ownIPAddress before serializing, and does
        /// nothing while disconnected.
        /// </summary>
        public void Send(OrionDatagram datagram)
        {
            if (!isConnected)
                return;
            try
            {
                datagram.SourceAddress = ownIPAddress;
                orionCoreInterface.NewEvent(datagram.ToArray());
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Only a COMException whose message is exactly Range check error is swallowed; any
                // other COMException reaches the caller.
                if (e.Message != "Range check error")
                    throw;
            }
        }

        /// <summary>
        /// Sends a prebuilt buffer unchanged, with no address stamp and no handling of COM errors.
        /// </summary>
        public void Send(byte[] buffer)
        {
            if (!isConnected)
                return;
            orionCoreInterface.NewEvent(buffer);
        }
        #endregion

        #region Event handlers
        public OrionEventRecvHandler OnEventReceivedHandler
        {
            // Write-only and additive: each assignment subscribes one more handler, and nothing is
            // replaced or removed.
            set { eventSink.eventHandler += value; }
        }

        public OrionEventHandler OnDisconnectedHandler
        {
            // Each assignment adds another handler, which the status checker invokes after it
            // disconnects.
            set { disonnectHandler += value; }
        }
        #endregion

        #region Event handler implementations
        private event OrionEventHandler disonnectHandler;
        #endregion
    }
}
