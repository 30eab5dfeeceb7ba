/*
 * Receives XML event messages on an RTSP metadata stream and routes motion and digital-input
 * topics to helper objects. OpenStream chooses the RTSP path and creates the helpers according to
 * device settings before it opens the base stream. ProcessEventMessage decodes each message as
 * ASCII, extracts its topic and hands the full text to the matching helper. ClearSources frees
 * whichever helpers were created.
 */
namespace CameraStreaming
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using Gardalor;
    using Gardalor.Config;
    using Gardalor.RealTimeFrameProviding;

    using StreamHelpers;

    internal class BewardEventStream : RtspMotionStreamBase
    {
        /// <summary>
        /// Created only when camera motion detection is enabled at open time; otherwise it stays
        /// null.
        /// </summary>
        private MotionEventHelper motionHelper;
        private InputStateHelper inputHelper;
        /// <summary>
        /// Resolves the RTSP port and is built with a null second argument.
        /// </summary>
        private readonly CameraPortResolver portResolver;

        public BewardEventStream(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            this.portResolver = new CameraPortResolver(connectionParameters, null);
        }

        protected override bool OpenStream(CancellationToken ct)
        {
            // The HTTP port is set to 80 on every open.
            this.SetHttpPort(80);
            // High resolution and low resolution each set a fresh path on every connect; any other
            // stream type keeps whatever RtspPath already holds.
            if (this.StreamParameters.StreamType == StreamTypes.HighResolution)
            {
                this.RtspPath = "/video1";
            }
            else if (this.StreamParameters.StreamType == StreamTypes.LowResolution)
            {
                this.RtspPath = "/video1s";
            }

            if (this.DeviceSettings.IsSoundOn)
            {
                // With sound on, audio is requested by appending to the path chosen above.
                this.RtspPath += "+audio1";
            }

            if (this.DeviceSettings.IsCamMDEnabled)
            {
                this.motionHelper = new MotionEventHelper(this.DeviceSettings, OnMotionDetected, OnMotionEnded, true);
                this.motionHelper.Initialize();
            }

            if (this.DeviceSettings.IsIOProcessingOn)
            {
                // The input parser is created for a single input.
                this.inputHelper = new InputStateHelper(OnDigitalInputChanged, 1);
            }

            return base.OpenStream(ct);
        }

        protected override int GetRtspPort()
        {
            return this.portResolver.GetRtspPort();
        }

        protected override void ProcessEventMessage(Basic.Data.ByteDataChunk message, bool isKeyFrame, double timestamp)
        {
            if (message == null)
            {
                return;
            }

            // With both features off, messages are dropped before decoding.
            if (!this.DeviceSettings.IsCamMDEnabled && !this.DeviceSettings.IsIOProcessingOn)
            {
                return;
            }

            var data = Encoding.ASCII.GetString(message.Buffer, message.BeginOffset, message.Length);
            // The topic is the text between "tns1:" and the closing wsnt:Topic tag; a message
            // without one gives an empty string, which matches neither branch below.
            var topicRegex = Regex.Match(data, @"(?<=tns1:)(.*)(?=</wsnt:Topic)").Value;

            // MD Alarm
            if (this.DeviceSettings.IsCamMDEnabled
                && string.Compare(topicRegex, "VideoSource/MotionAlarm", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The helper gets the whole decoded message, not just the topic.
                this.motionHelper.ProcessDetectionData(data);
            }

            // IO Trigger
            if (this.DeviceSettings.IsIOProcessingOn
                && string.Compare(topicRegex, "Device/Trigger/DigitalInputs", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                this.inputHelper.ProcessAlarmInData(data);
            }
        }

        protected override void ClearSources()
        {
            // The null-conditional calls cover helpers that were never created because their
            // setting was off.
            this.motionHelper?.FreeResources();
            this.inputHelper?.FreeResources();
            base.ClearSources();
        }
    }

    internal class InputStateHelper : DigitalInputParserBase<string>
    {
        public InputStateHelper(Action<int, int> onDigitalInputChanged, int inputCount) : base(onDigitalInputChanged, inputCount)
        {
        }

        /// <summary>
        /// Returns 1 when the message's InputNumber equals inputNumber and its State value is
        /// "true" in any letter case, 0 for any other State, and null for an empty message or a
        /// different input; e.g. InputNumber 1 with State true gives 1 for input 1 and null for
        /// input 2.
        /// </summary>
        protected override int? ParseInputState(int inputNumber, string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                var number = int.Parse(Regex.Match(message, @"(?<=InputNumber""\s*Value="")(\d+)").ToString());
                if (inputNumber == number)
                {
                    // 1 == set on, 0 == set off
                    if (string.Compare(Regex.Match(message, @"(?<=State""\s*Value="")(.*)(?=""/></tt:Data>)").ToString(),
                            "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return 1;
                    }

                    return 0;
                }
            }

            return null;
        }
    }
}
