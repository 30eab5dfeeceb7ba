/*
 * Drives a frame source in a reconnect loop, in which Run calls ProcessSession until the source
 * requests a stop or a session sets finished. Each session waits for a connection by retrying
 * TryConnect with doubling sleeps, then copies auxiliary data and starts receiving. FinishSession
 * then ends receiving and reinitializes the source whether or not the session threw. In this class
 * exceptions are logged and the loop continues, and CurrentBackoffMs carries the retry delay from
 * one attempt to the next.
 */
using System;
using Basic.Exceptions;
using Basic.Net;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Gardalor.IpDevices.Attributes;
using Basic.Net.Connection;
using Basic.Parsing.TransportLevel;

namespace Basic
{
    public class FrameStreamWorker : IStreamWorker
    {
        #region Data members

        protected IFrameSource frameSource;

        protected int CurrentBackoffMs = InitialBackoffMs;

        protected const int InitialBackoffMs = 1000;

        protected int FrameTimeoutMs = 15000;

        /// <summary>
        /// Doubling stops once the delay reaches this cap, so the sleeps run 1000, 2000, 4000,
        /// 8000, 16000 and 32000 ms, and then stay at 32000 ms, each plus a random offset.
        /// </summary>
        protected const int MaxBackoffMs = 32000;

        #endregion Data members

        #region IFrameProvider Members

        public void Run(IFrameSource source)
        {
            frameSource = source;
            int jitter = RandomSource.Next(500, InitialBackoffMs);
            FrameReadTimer timer = null;
            while (!frameSource.IsStopRequested)
            {

                // FrameTimeoutMs plus jitter is read only when the timer is first created, so
                // later changes to FrameTimeoutMs must be made before Run starts.
                if (timer == null)
                {
                    timer = new FrameReadTimer(FrameTimeoutMs + jitter);
                }
                else
                {
                    timer.Restart();
                }
                bool finished;
                ProcessSession(out finished);
                if (finished)
                {
                    return;
                }


            }
        }

        public virtual void ProcessSession(out bool finished)
        {
            finished = false;
            try
            {
                // The inner finally makes FinishSession run even when ConnectAndReceive throws,
                // and the outer catch also logs anything FinishSession itself throws.
                try
                {
                    ConnectAndReceive();
                }
                finally
                {
                    FinishSession();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, "Ошибка при подключении или получнеии кадров");
            }
        }


        protected virtual void ConnectAndReceive()
        {
            WaitForConnection();
            // WaitForConnection also returns when a stop is requested without a connection, so
            // this check keeps receiving from starting on an unconnected source.
            if (frameSource.IsStopRequested)
            {
                return;
            }
            frameSource.CopyAuxiliaryData();
            frameSource.StartReceive();
        }

        protected void WaitForConnection()
        {
            while (!frameSource.TryConnect())
            {
                if (frameSource.IsStopRequested)
                {
                    return;
                }
                frameSource.Reinitialize();
                // MarkError is given the bare backoff, without the random offset that the sleep
                // adds.
                frameSource.MarkError(CurrentBackoffMs);
                System.Threading.Thread.Sleep(CurrentBackoffMs + RandomSource.Next(50, 500));
                if (CurrentBackoffMs < MaxBackoffMs)
                {
                    CurrentBackoffMs *= 2;
                }
            }
            // The early return on stop skips this reset, so a later Run continues from the grown
            // delay.
            CurrentBackoffMs = InitialBackoffMs;
        }

        protected virtual void FinishSession()
        {
            frameSource.FinishReceive();
            frameSource.Reinitialize();
        }

        #endregion IFrameProvider Members
    }

}
