/*
 * Base for digital-input helpers that turns raw alarm data into change notifications. The derived
 * _ProcessDigitalInputsData fills the current port list for one payload. ProcessAlarmInData then
 * signals only those ports whose index/value pair differs from the previous payload, and stores
 * the current list as the new previous state. Exceptions from processing or cleanup are logged and
 * swallowed, so callers never see them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Gardalor.IpDevices.IO;
using Basic.Device.Common;

namespace Basic.Device.Alarm.DigitalInputs
{
    public abstract class DigitalInputsHelperBase<TData> : IDigitalInputsHelper<TData>
    {
        /// <summary>
        /// Previous holds the last successfully processed payload's ports; current is rebuilt for
        /// each payload and holds at most one entry per port index.
        /// </summary>
        private readonly List<DigitalPort> _previousDigitalInputsStates = new List<DigitalPort>();
        private readonly List<DigitalPort> _currentDigitalInputsStates = new List<DigitalPort>();

        private readonly DigitalInputComparer _digitalsInputComparer = new DigitalInputComparer();

        private readonly DigitalInputsSignal _processDigitalInputsSignal;

        [Obsolete("Использовать конструктор с делегатом ProcessDigitalInputsSignal")]
        protected DigitalInputsHelperBase(Action<int, int> processDigitalInputsSignal)
        {
            // Adapts the obsolete Action<int, int> callback to the DigitalInputsSignal delegate
            // through its Invoke method.
            _processDigitalInputsSignal = processDigitalInputsSignal.Invoke;
        }

        protected DigitalInputsHelperBase(DigitalInputsSignal processDigitalInputsSignal)
        {
            _processDigitalInputsSignal = processDigitalInputsSignal;
        }

        protected void AddCurrentDigitalInput(DigitalPort newInputPort)
        {
            // A later report for the same index replaces the earlier one, so the last value given
            // for a port within one payload wins.
            int idx = _currentDigitalInputsStates.FindIndex(port => port.Index == newInputPort.Index);
            if (idx == -1)
            {
                _currentDigitalInputsStates.Add(newInputPort);
            }
            else
            {
                _currentDigitalInputsStates[idx] = newInputPort;
            }
        }

        protected void InvertDigitalPortValue(int portIndex)
        {
            // The toggle is based on the previous payload, not the current one: previous 1 gives 1
            // -> 0; previous 0 or no entry gives 1. Calling it twice for the same port in one
            // payload therefore still yields the same value.
            int portOldValue = _previousDigitalInputsStates.FirstOrDefault(p => p.Index == portIndex)?.Value ?? 0;
            int portValue = portOldValue != 0 ? 0 : 1;
            var port = new DigitalPort(portIndex, portValue);

            AddCurrentDigitalInput(port);
        }

        protected void AddCurrentDigitalInputs(List<DigitalPort> digitalPorts)
        {
            foreach (DigitalPort port in digitalPorts)
            {
                AddCurrentDigitalInput(port);
            }
        }

        protected abstract void _ProcessDigitalInputsData(TData digitalInputsData);

        protected virtual bool IsNullableDataAllowed
        {
            get { return false; }
        }

        public void ProcessAlarmInData(TData digitalInputsData)
        {
            try
            {
                // Current states are cleared even when the payload is then skipped, but previous
                // states are kept because SaveDigitalInputsStates is not reached.
                _currentDigitalInputsStates.Clear();

                if (digitalInputsData == null && !IsNullableDataAllowed)
                {
                    return;
                }
                
                // обработка должна заполнить коллекцию _currentDigitalInputsStates состояниями цифровых входов
                _ProcessDigitalInputsData(digitalInputsData);

                // Except keeps current ports with no equal index/value pair in previous. Example:
                // previous {(1,0),(2,1)}, current {(1,1),(2,1)} signals only port 1 with value 1.
                // A port missing from the current payload produces no signal.
                foreach (var pair in _currentDigitalInputsStates.Except(_previousDigitalInputsStates, _digitalsInputComparer))
                {
                    _processDigitalInputsSignal(pair.Index, pair.Value);
                }

                // Saving happens only after all signals succeed; if processing or a callback
                // throws, the previous states stay as they were.
                SaveDigitalInputsStates();
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "88CB652B-3849-45B3-ACF3-705169CE0274");
            }
        }

        protected virtual void _FreeResources()
        {}

        public void FreeResources()
        {
            try
            {
                _FreeResources();
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "BCFC83BB-86CC-4126-933F-AB454C5B501A");
            }
        }

        private void SaveDigitalInputsStates()
        {
            _previousDigitalInputsStates.Clear();

            foreach (var p in _currentDigitalInputsStates)
            {
                _previousDigitalInputsStates.Add(p);
            }
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private class DigitalInputComparer : IEqualityComparer<DigitalPort>
        {
            /// <summary>
            /// Two ports are equal only when both index and value match; this comparison is what
            /// makes a value change count as new.
            /// </summary>
            public bool Equals(DigitalPort x, DigitalPort y)
            {
                return x.Index == y.Index && x.Value == y.Value;
            }

            public int GetHashCode(DigitalPort obj)
            {
                // Example: index 3, value 1 gives (3 << 8) ^ 1 = 769.
                return (obj.Index << 8) ^ obj.Value;
            }
        }
    }
}
