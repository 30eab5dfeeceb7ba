/*
 * Holds one known car: its plate, model, color, the owner's three name parts, its groups and
 * free-form notes, plus optional external identifiers. Records are matched by plate text alone,
 * ignoring whitespace and letter case, both in Equals and in Like. The export helper uses Like to
 * attach owner details to recognized plates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PlateRecognition.Common
{
    [Serializable]
    [GardalorSerializable]
    public class CarRecord : IEquatable<CarRecord>
    {
        /// <summary>The plate event's archive columns a query compares (the unified search's column numbers).</summary>
        public enum HeaderIndex
        {
            Plate1 = 1,
            Direction = 16
        }

        /// <summary>
        /// OptionalField keeps serialized data without these fields readable. The getters map the
        /// resulting null strings to empty.
        /// </summary>
        [OptionalField]
        private string _externalOwnerId;

        [OptionalField]
        private string _externalSysId;

        [OptionalField]
        private string _externalId;

        [OptionalField]
        private DateTime _modificationTimeUtc;

        /// <summary>
        /// Every new record gets a fresh random Id, empty strings and an empty group list, so these
        /// members start non-null.
        /// </summary>
        public CarRecord()
        {
            Id = Guid.NewGuid();
            CarColor = string.Empty;
            CarOwnerSecondName = string.Empty;
            CarOwnerThirdName = string.Empty;
            LicensePlateNumber = string.Empty;
            CarModel = string.Empty;
            CarOwnerFirstName = string.Empty;
            Groups = new List<CarGroup>();
            AdditionalInfo = string.Empty;
        }

        public Guid Id { get; set; }

        public string LicensePlateNumber { get; set; }

        public string CarModel { get; set; }

        public string CarColor { get; set; }

        public string CarOwnerFirstName { get; set; }

        public string CarOwnerSecondName { get; set; }

        public string CarOwnerThirdName { get; set; }

        public List<CarGroup> Groups { get; set; }

        public string AdditionalInfo { get; set; }

        public string ExternalOwnerId
        {
            get { return _externalOwnerId ?? string.Empty; }
            set { _externalOwnerId = value; }
        }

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

        public bool Equals(CarRecord other)
        {
            // Records with different Ids but the same normalized plate are equal.
            return other != null && Like(other.LicensePlateNumber);
        }

        /// <summary>
        /// Both plates must be non-null. Each is stripped of whitespace and upper-cased
        /// invariantly, then compared character by character, so "a 123 bc" is like "A123BC".
        /// </summary>
        public bool Like(string licensePlateNumber)
        {
            IEnumerable<char> thisNamePreProcessed = LicensePlateNumber.Where(c => !char.IsWhiteSpace(c)).Select(char.ToUpperInvariant);
            IEnumerable<char> anotherNamePreprocessed = licensePlateNumber.Where(c => !char.IsWhiteSpace(c)).Select(char.ToUpperInvariant);

            return thisNamePreProcessed.SequenceEqual(anotherNamePreprocessed);
        }

        public string GetLicensePlateNumberWithOutWhitespace()
        {
            // Applies the same normalization as Like but returns a string, so " ab 12 " becomes
            // "AB12".
            return new string(LicensePlateNumber.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        }
    }
}
