using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.RealTimeFrameProviding;

// The two readers of the pulled ONVIF notifications OnvifClient2.ListenOnvifFacts makes (nested, as 003's
// Basic.Device.Alarm.Detection.OnvifDetectionHelper holds the global-looking name).
internal partial class OnvifClient2
{
    // The state a notification's data items give (ONVIF: SimpleItem Name/Value), by the item names; null when none.
    private static bool? ReadState(NotificationMessageHolderType message, params string[] names)
    {
        foreach (var item in message.Message.GetElementsByTagName("*").Cast<System.Xml.XmlElement>().Where(e => e.LocalName == "SimpleItem"))
        {
            if (!names.Contains(item.GetAttribute("Name"), StringComparer.OrdinalIgnoreCase) || item.ParentNode == null || item.ParentNode.LocalName != "Data")
                continue;
            var value = item.GetAttribute("Value");
            int number;
            return int.TryParse(value, out number) ? number > 0 : string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
        return null;
    }

    private static string Topic(NotificationMessageHolderType message)
    {
        return message.Topic.Any == null ? "" : string.Concat(message.Topic.Any.Select(node => node.Value ?? node.InnerText));
    }

    /// <summary>The camera's motion (the data items IsMotion/State/motion, as 003's MotionStateParser reads them): motion
    /// over the whole picture, or none; with resetOnTimeout a pull that brings no motion message ends the motion.</summary>
    private sealed class OnvifDetectionHelper
    {
        private readonly Action<Rect[]> _onMotion;
        private readonly Action _onNoMotion;
        private readonly bool _resetOnTimeout;
        private bool _motion;

        public OnvifDetectionHelper(ConnectionParameters conParams, Action<Rect[]> onMotion, Action onNoMotion, bool resetOnTimeout)
        {
            _onMotion = onMotion;
            _onNoMotion = onNoMotion;
            _resetOnTimeout = resetOnTimeout;
        }

        public void Initialize()
        {
            _motion = false;
        }

        public void ProcessDetectionData(List<NotificationMessageHolderType> messages)
        {
            var states = messages.Select(m => ReadState(m, "IsMotion", "State", "motion")).Where(s => s.HasValue).ToList();
            if (states.Count == 0)
            {
                if (_resetOnTimeout && _motion)
                {
                    _motion = false;
                    _onNoMotion();
                }
                return;
            }
            _motion = states.Last().Value;
            if (_motion)
                _onMotion(new[] { new Rect(0, 0, 1, 1) });
            else
                _onNoMotion();
        }
    }

    /// <summary>The camera's digital inputs: a message of a topic naming an input (DigitalInput/LogicalState, ONVIF's
    /// Device/Trigger/DigitalInput) gives its state; the input's number is the last number of its source token (0-based
    /// as the stream's OnInputSignalLevelChanged takes it; 0 when the token holds none).</summary>
    private sealed class OnvifIOHelper
    {
        private readonly Action<int, int> _onInput;

        public OnvifIOHelper(Action<int, int> onInput)
        {
            _onInput = onInput;
        }

        public void ProcessAlarmInData(List<NotificationMessageHolderType> messages)
        {
            foreach (var message in messages.Where(m => Topic(m).IndexOf("DigitalInput", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                var state = ReadState(message, "LogicalState", "State");
                if (!state.HasValue)
                    continue;
                var source = message.Message.GetElementsByTagName("*").Cast<System.Xml.XmlElement>()
                    .FirstOrDefault(e => e.LocalName == "SimpleItem" && e.ParentNode != null && e.ParentNode.LocalName == "Source");
                var digits = Regex.Match(source == null ? "" : source.GetAttribute("Value"), @"(\d+)\D*$");
                _onInput(digits.Success ? int.Parse(digits.Groups[1].Value) : 0, state.Value ? 1 : 0);
            }
        }
    }
}
