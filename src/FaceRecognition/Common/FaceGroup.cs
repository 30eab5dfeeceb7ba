/*
 * Serializable face group whose equality rests on Id alone; its optional fields let data saved
 * without them still load.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace FaceRecognition.Common
{
	/// <summary>
	/// face group
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FaceGroup : IEquatable<FaceGroup>
    {

		/// <summary>
		/// These fields are optional so older serialized groups still deserialize; the missing
		/// strings stay null and the time stays DateTime.MinValue.
		/// </summary>
		[OptionalField]
		private string _externalSysId;
		[OptionalField] 
		private string _externalId;
		[OptionalField]
		private DateTime _modificationTimeUtc;

		/// <summary>
		/// ModificationTimeUtc is not set here and starts at DateTime.MinValue.
		/// </summary>
		public FaceGroup(Guid id, string externalId, string name, int color, bool intercept = false, string externalSysId = "")
        {
            Id = id;
            Name = name;
            Color = color;
            Intercept = intercept;
            ExternalId = externalId;
            ExternalSysId = externalSysId;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Color { get; set; }

        public bool Intercept { get; set; }

        /// <summary>
        /// A null backing value reads as an empty string, so these getters never return null.
        /// </summary>
        public string ExternalSysId
        {
            get => _externalSysId ?? string.Empty;
            set => _externalSysId = value;
        }

        public string ExternalId
        {
            get => _externalId ?? string.Empty;
            set => _externalId = value;
        }

        public DateTime ModificationTimeUtc
        {
            get => _modificationTimeUtc;
            set => _modificationTimeUtc = value;
        }

        /// <summary>
        /// Compares Id only, so groups with different names or colours but the same Id are equal; a
        /// null argument gives false.
        /// </summary>
        public bool Equals(FaceGroup other)
        {
            return other != null && Id == other.Id;
        }
    }
}
