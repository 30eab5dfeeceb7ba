/*
 * Generic alarm substream whose PlaybackLoop repeatedly receives one alarm payload, classifies it
 * with GetAlarmDataType and routes it to the motion-detection helper, the digital-input helper, or
 * both. Derived classes must assign MdHelper and IOHelper before OpenStream runs. A helper is only
 * used when it is non-null and its matching connection flag (IsCamMDEnabled or IsIOProcessingOn)
 * is on. ClearSources releases whichever helpers are active under the same conditions.
 */
using System.Threading;
using Atol.Data;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Common;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Alarm
{
    public abstract class AlarmSubStreamBase<TData, TArea> : CameraStreamBase
        where TArea : IAlarmArea, new()
    {
        protected const int RecieveTimeoutDefaultMs = 200;

        protected DetectionBaseHelper<TData, TArea> MdHelper;

        protected IDigitalInputsHelper<TData> IOHelper;

        protected CgiWebClient CgiCommandExecutor = new CgiWebClient();

        protected bool IsUsingRecieveTimeout = true;

        /// <summary>
        /// Interval given to the Throttle that PlaybackLoop creates when IsUsingRecieveTimeout is
        /// true; 200 ms unless a derived class overrides it.
        /// </summary>
        protected virtual int RecieveTimeoutMs
        {
            get { return RecieveTimeoutDefaultMs; }
        }

        protected AlarmSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {}

        /// <summary>
        /// Only the motion-detection helper is initialized here; the digital-input helper has no
        /// initialization step in this base.
        /// </summary>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            if (conParams.IsCamMDEnabled && MdHelper != null)
            {
                MdHelper.Initialize();
            }

            return true;
        }

        protected override void ClearSources()
        {
            if (conParams.IsCamMDEnabled && MdHelper != null)
            {
                MdHelper.FreeResources();
            }

            if (conParams.IsIOProcessingOn && IOHelper != null)
            {
                IOHelper.FreeResources();
            }
        }

        protected abstract AlarmType GetAlarmDataType(TData alarmData);

        protected abstract TData RecieveData(CancellationToken cancellationToken);

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            Throttle recieveTimeout = null;

            if (IsUsingRecieveTimeout)
            {
                recieveTimeout = new Throttle(RecieveTimeoutMs);
            }

            // Iterates until cancellation is requested or isRunning becomes true, receiving and
            // dispatching one payload per pass.
            while (!cancellationToken.IsCancellationRequested && !isRunning)
            {
                var data = RecieveData(cancellationToken);

                var event_type = GetAlarmDataType(data);

                // Both helper checks are independent, so a payload flagged with both
                // MotionDetection and DigitalInput, or classified as Empty, reaches both helpers
                // in the same pass.
                if (conParams.IsCamMDEnabled && MdHelper != null)
                {
                    // AlarmType.Empty means the data could not be classified, so it is given to
                    // every enabled helper. Each helper then decides whether it applies.
                    if (event_type.HasFlag(AlarmType.MotionDetection) ||
                        event_type == AlarmType.Empty)
                    {
                        MdHelper.ProcessDetectionData(data);
                    }
                }

                if (conParams.IsIOProcessingOn && IOHelper != null)
                {
                    if (event_type.HasFlag(AlarmType.DigitalInput) ||
                        event_type == AlarmType.Empty)
                    {
                        IOHelper.ProcessAlarmInData(data);
                    }
                }
                // With no throttle (IsUsingRecieveTimeout false) the next RecieveData call follows
                // immediately.
                if (recieveTimeout != null)
                {
                    recieveTimeout.WaitIfNeeded();
                }
            }
        }
    }
}
