/*
 * Serializable message-type filter for one channel: an allow-all flag plus lists of allowed type
 * and subtype identifiers. A new instance allows all events and has empty lists. The two
 * deserialization callbacks give data saved without some of these fields the same defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiteNo
{
    [Serializable]
    [GardalorSerializable]
    internal class MsgTypeFilterSettings
    {
        [OptionalField]
        private bool _allowAllEvents = true;

        [OptionalField]
        private List<int> _allowedLogMsgTypes = new List<int>();

        [OptionalField]
        private List<int> _allowedMsgSubTypes = new List<int>();

        public bool AllowAllEvents
        {
            get
            {
                return _allowAllEvents;
            }

            set
            {
                _allowAllEvents = value;
            }
        }

        public List<int> AllowedLogMsgTypes
        {
            get
            {
                return _allowedLogMsgTypes;
            }

            set
            {
                _allowedLogMsgTypes = value;
            }
        }

        public List<int> AllowedMsgSubTypes
        {
            get
            {
                return _allowedMsgSubTypes;
            }

            set
            {
                _allowedMsgSubTypes = value;
            }
        }

        /// <summary>
        /// Field initializers do not run on deserialization, so the allow-all default is set here
        /// and is overwritten only when the saved data holds the field.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _allowAllEvents = true;
        }

        /// <summary>
        /// Saved data that lacks a list field leaves it null, because field initializers do not run
        /// during deserialization. This callback replaces each null with an empty list so readers
        /// need not check for null. The property setters can still store null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if ( _allowedLogMsgTypes == null )
            {
                _allowedLogMsgTypes = new List<int>();
            }

            if ( _allowedMsgSubTypes == null )
            {
                _allowedMsgSubTypes = new List<int>();
            }
        }
    }
}
