/*
 * Describes a named car group with a numeric color and two flags, plus optional external
 * identifiers and a UTC modification time. The shorter constructors all forward to the
 * seven-argument one, which gets empty external ids and false for any flag they omit. Equality
 * rests on Id alone, while Like compares names loosely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PlateRecognition.Common
{
    [Serializable]
    [GardalorSerializable]
    public class CarGroup : IEquatable<CarGroup>
    {
        /// <summary>
        /// OptionalField lets serialized data that lacks these fields still deserialize. The string
        /// getters then turn the resulting null into an empty string.
        /// </summary>
        [OptionalField]
        private string _externalSysId;

        [OptionalField]
        private string _externalId;

        [OptionalField]
        private DateTime _modificationTimeUtc;

        /// <summary>
        /// Default group: Guid.Empty id, empty strings, color 0 and both flags false.
        /// </summary>
        public CarGroup()
            : this(Guid.Empty, string.Empty, string.Empty, string.Empty, 0, false, false)
        {
        }

        public CarGroup(Guid id, string name, int color)
            : this(id, string.Empty, string.Empty, name, color, false, false)
        {
        }

        public CarGroup(Guid id, string name, int color, bool intercept)
            : this(id, string.Empty, string.Empty, name, color, intercept, false)
        {
        }

        public CarGroup(Guid id, string name, int color, bool intercept, bool openBarrier)
            : this(id, string.Empty, string.Empty, name, color, intercept, openBarrier)
        {
        }

        /// <summary>
        /// Note the order: externalId, then externalSysId, come before name.
        /// </summary>
        public CarGroup(Guid id, string externalId, string externalSysId, string name, int color, bool intercept, bool openBarrier)
        {
            Id = id;
            Name = name;
            Color = color;
            Intercept = intercept;
            OpenBarrier = openBarrier;

            ExternalId = externalId;
            ExternalSysId = externalSysId;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Int32 Color { get; set; }

        public Boolean Intercept { get; set; }

        public Boolean OpenBarrier { get; set; }

        public string ExternalSysId
        {
            get { return _externalSysId ?? string.Empty; }
            set { _externalSysId = value; }
        }

        public string ExternalId
        {
            get { return _externalId ?? string.Empty; }
            set { _externalId = value; }
        }

        public DateTime ModificationTimeUtc
        {
            get { return _modificationTimeUtc; }
            set { _modificationTimeUtc = value; }
        }

        public bool Equals(CarGroup other)
        {
            // Name, color and flags are ignored, and a null other is never equal.
            return other != null && Id == other.Id;
        }

        public bool Like(string name)
        {
            // A null or empty name on either side gives false, so two unnamed groups never match.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(Name))
                return false;

            // Whitespace is dropped and letters are upper-cased invariantly, so " vip a " and
            // "VIPa" both become "VIPA" and match.
            IEnumerable<char> namePreProcessed =  name.Where(c => !char.IsWhiteSpace(c)).Select(char.ToUpperInvariant);
            IEnumerable<char> thisNamePreProcessed = Name.Where(c => !char.IsWhiteSpace(c)).Select(char.ToUpperInvariant);

            return namePreProcessed.SequenceEqual(thisNamePreProcessed);
        }
    }
}
