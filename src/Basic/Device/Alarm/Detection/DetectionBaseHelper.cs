/*
 * Turns raw detection data into motion or no-motion callbacks over a list of alarm areas.
 * Initialize asks the subclass for areas, which AddArea places into a staging list that is then
 * swapped in atomically, falls back to a default area when none arrive, and may start a thread
 * that repeats this every minute. ProcessDetectionData runs the subclass check on each area,
 * updates each area's IsEnabled, and reports the rectangles of active areas or no detection.
 * FreeResources stops the refresh thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Alarm.Detection
{
    public abstract class DetectionBaseHelper<TData, TArea> where TArea : IAlarmArea, new()
    {
        /// <summary>
        /// Interval in milliseconds handed to TickTimeout when no area changed state.
        /// </summary>
        private const int MaxStateHoldingPeriod = 1000;
        /// <summary>
        /// Milliseconds the refresh thread sleeps between area updates.
        /// </summary>
        private const int AreasUpdateTimeout = 60000;
        protected ConnectionParameters ConParams;
        private List<TArea> _areasUpdating;
        private WorkerThread _thUpdater;
        private readonly Action<Rect[]> _proccessMDresults;
        private readonly Action _processNoDetection;
        private readonly bool _isUsingAreasUpdating;
        /// <summary>
        /// Tick of the last report, kept for TickTimeout and null until it first sets it.
        /// </summary>
        private int? _lastStateUpdateTime;
        private ResourceHolder _leaksSentinel;

        /// <summary>
        /// Returns true or false for an area's state, or null to leave the area's state unchanged.
        /// </summary>
        protected abstract bool? _ProcessDetectionData(IAlarmArea area, TData rawDetectionData);

        protected virtual bool IsNullableDataAllowed
        {
            get { return false; }
        }

        protected ICgiCommandExecutor CgiCommandExecutor = new CgiWebClient();

        private volatile List<TArea> _areas = new List<TArea>();

        protected DetectionBaseHelper(ConnectionParameters connectionParameters, Action<Rect[]> proccessMDresults,
                Action processNoDetection, bool isUsingAreasUpdating)
        {
            ConParams = connectionParameters;
            _proccessMDresults = proccessMDresults;
            _processNoDetection = processNoDetection;
            _isUsingAreasUpdating = isUsingAreasUpdating;
        }

        public virtual void Initialize()
        {
            // Starting from an empty list means that if the update below fails, the default area
            // is used.
            _areas = new List<TArea>();
            UpdateAreaSettings();
            if (_areas.Count == 0)
                SetDefaultArea();
            if (!_isUsingAreasUpdating) 
                return;
            
            _thUpdater = WorkerThread.Start(AreasUpdateThreadFunc,
                string.Format("MotionDetectionUpdateAreasThread-{0}", ConParams.Address));
            _leaksSentinel = new ResourceHolder(this);
        }

        public void FreeResources()
        {
            try
            {
                if (_thUpdater != null)
                {
                    _leaksSentinel.Dispose();
                    _thUpdater.Stop();
                    _thUpdater = null;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "Произошла ошибка при осовобождении ресурсов");
            }
        }

        protected virtual void _UpdateAreaSettings()
        {
            AddArea(new TArea());
        }

        private void UpdateAreaSettings()
        {
            try
            {
                _areasUpdating = new List<TArea>();
                _UpdateAreaSettings();
                // Readers enumerating the old list keep it intact, since only the reference is
                // replaced; if the subclass throws, the previous list stays in place.
                Interlocked.Exchange(ref _areas, _areasUpdating);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "Произошла ошибка при обновлении зон");
            }
        }

        protected virtual void _SetDefaultArea()
        {
        }

        private void SetDefaultArea()
        {
            try
            {
                // Staging points at the live list here, so areas added by _SetDefaultArea go
                // straight into _areas.
                _areasUpdating = _areas;
                _SetDefaultArea();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "Произошла ошибка при установке зоны по умолчанию");
            }
            if (_areas.Count > 0) 
                return;
            
            LogFacade.LogErrorMessage("No camera motion detection areas were set - will use default area");
            AddArea(new TArea());
        }

        private void AreasUpdateThreadFunc(ThreadContext threadArgs)
        {
            try
            {
                CancellationToken token = threadArgs.Token;
                while (!token.IsCancellationRequested)
                {
                    // The first refresh happens a full timeout after Initialize, and the token is
                    // checked only after each sleep and update.
                    Thread.Sleep(AreasUpdateTimeout);
                    UpdateAreaSettings();
                    if (_areas.Count <= 0)
                    {
                        LogFacade.LogErrorMessage("No camera motion detection areas were received - will use default area");
                        // A fresh list holding the default area is built and swapped in, so the
                        // list being enumerated is never changed.
                        _areasUpdating = new List<TArea>();
                        AddArea(new TArea());
                        Interlocked.Exchange(ref _areas, _areasUpdating);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches here, including OutOfMemoryException, is logged and
                // ends the refresh loop.
                LogFacade.LogExceptionMessage(ex, "Произошла ошибка при обновлении зон");
            }
        }

        public void ProcessDetectionData(TData rawDetectionData)
        {
            bool stateHoldingPeriodElapsed = true;
            List<Rect> areasWithMotionRects = new List<Rect>();

            // Null data is dropped unless a subclass overrides IsNullableDataAllowed.
            if ((object) rawDetectionData == null && !IsNullableDataAllowed)
                return;

            // The list reference is read once, so a swap by the refresh thread does not disturb
            // this loop.
            foreach (TArea area in _areas)
            {
                bool? detected;
                try
                {
                    detected = _ProcessDetectionData(area, rawDetectionData);
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // A failing check counts as no detection, which can switch an active area off.
                    detected = false;
                    LogFacade.LogExceptionMessage(ex,
                        "Произошла ошибка при обработке данных детекции");
                }

                if (detected.HasValue)
                {
                    bool? state = detected;
                    bool isEnabled = area.IsEnabled;
                    // The test is null exactly when the new result differs from the area's state;
                    // for example, a disabled area reported as detected becomes enabled and forces
                    // an immediate report.
                    if (((state.GetValueOrDefault() == isEnabled) ? (state.HasValue ? new bool?(true) : null) : null) == null)
                    {
                        stateHoldingPeriodElapsed = false;
                        area.IsEnabled = detected.Value;
                    }
                }

                if (area.IsEnabled)
                    areasWithMotionRects.Add(new Rect(area.Left, area.Top, area.Width,
                        area.Height));
            }
            // When no area changed, callbacks fire only if TickTimeout.ExpireAndRestart returns
            // true for _lastStateUpdateTime and MaxStateHoldingPeriod; otherwise the call ends
            // without reporting.
            if (stateHoldingPeriodElapsed && ! TickTimeout.ExpireAndRestart(ref _lastStateUpdateTime, MaxStateHoldingPeriod, false))   return;
            
            if (areasWithMotionRects.Count > 0)
            {
                _proccessMDresults.Invoke(areasWithMotionRects.ToArray());
                return;
            }
            _processNoDetection.Invoke();
        }

        protected void AddArea(TArea area)
        {
            // Adds to the staging list, so it must be called only from the update or default-area
            // hooks.
            _areasUpdating.Add(area);
        }

        protected int AreasCount
        {
            get { return _areas.Count; }
        }
    }
}
