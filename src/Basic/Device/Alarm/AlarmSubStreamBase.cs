/*
 * Base for alarm sub-streams that read alarm data from a device in a loop and pass each item to a
 * motion-detection helper, a digital-input helper or both. Subclasses decide how an item is
 * received and which alarm types it carries. This base decides, from the connection parameters and
 * those types, which helper gets the item. Subclasses set the helpers; this base initializes them
 * on connection and frees them on release.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using Basic.Device.Alarm.Detection;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Parsing;

namespace Basic.Device.Alarm
{
	public abstract class AlarmSubStreamBase<TData, TArea> : IAlarmSubStream
		where TArea : AlarmArea, new()
	{
		protected const int RecieveTimeoutDefaultMs = 200;

		protected DetectionBaseHelper<TData, TArea> MdHelper;
		protected IDigitalInputsHelper<TData> IOHelper;

		protected CgiCommandRunner CgiCommandExecutor = new CgiCommandRunner();

		protected bool IsUsingRecieveTimeout = true;

		protected virtual int RecieveTimeoutMs
		{
			// Subclasses can override this value. The 200 ms default is used only while
			// IsUsingRecieveTimeout is true.
			get { return RecieveTimeoutDefaultMs; }
		}

		protected AlarmSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

		protected override bool OnInitializationOfConnection(CancellationToken cancellationToken)
		{
			if (conParams.IsCamMDEnabled && MdHelper != null)
				MdHelper.Initialize();

			return true;
		}

		protected override void ReleaseResources()
		{
			if (conParams.IsCamMDEnabled && MdHelper != null)
				MdHelper.FreeResources();
			if (conParams.IsIOProcessingOn && IOHelper != null)
				IOHelper.FreeResources();
		}

		protected override void Process(CancellationToken cancellationToken)
		{
			ReceiveTimeoutTimer timeoutMeasurer = null;
			if (IsUsingRecieveTimeout)
				timeoutMeasurer = new ReceiveTimeoutTimer(RecieveTimeoutMs);

			// Each pass receives one item, dispatches it and then resets the timer, so the timer
			// is reset only after the helpers have handled the item. The loop stops on
			// cancellation or when imitation mode is on.
			while (!cancellationToken.IsCancellationRequested && !_isImitationModeOn)
			{
				TData alarmData = RecieveData(cancellationToken);
				var alarmDataType = GetAlarmDataType(alarmData);

				if (conParams.IsCamMDEnabled)
				{
					// An item goes to a helper when its type carries that helper's flag or equals
					// All, and only if that kind of processing is enabled.
					if (alarmDataType.HasFlag(AlarmType.MotionDetection) || alarmDataType == AlarmType.All)
						MdHelper.ProcessDetectionData(alarmData);
				}

				if (conParams.IsIOProcessingOn)
				{
					if (alarmDataType.HasFlag(AlarmType.DigitalInput) || alarmDataType == AlarmType.All)
						IOHelper.ProcessAlarmInData(alarmData);
				}

				if (timeoutMeasurer != null)
					timeoutMeasurer.Reset();
			}
		}

		protected abstract AlarmType GetAlarmDataType(TData alarmData);

		protected abstract TData RecieveData(CancellationToken cancellationToken);
	}
}
