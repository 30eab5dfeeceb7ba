/*
 * Serializable person record with name parts, groups, free-form info and external identifiers,
 * compared by Id. The constructor fills every string with empty text and stamps a new Id and the
 * current UTC creation time. After deserialization, OnDeserialized fills in a missing creation
 * time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FaceRecognition.Common
{
	/// <summary>
	/// Полное описание объекта
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FaceRecord
	{
		/// <summary>
		/// Optional so records saved without these fields still deserialize, leaving them null or
		/// default.
		/// </summary>
		[OptionalField]
		private string _externalSysId;
		[OptionalField] 
		private string _externalId;
		[OptionalField]
		private DateTime _modificationTimeUtc;
		[OptionalField] 
		private DateTime? _creationTimeUtc;

		public FaceRecord()
		{
			Id = Guid.NewGuid();
			LastName = string.Empty;
			FirstName = string.Empty;
			Patronymic = string.Empty;
			Groups = new List<FaceGroup>();
			AdditionalInfo = string.Empty;
			CreationTimeUtc = DateTime.UtcNow;
		}

		public Guid Id { get; set; }

		public int UserId { get; set; }

		public string LastName { get; set; }

		public string FirstName { get; set; }

		public string Patronymic { get; set; }

		public List<FaceGroup> Groups { get; set; }

		public string AdditionalInfo { get; set; }

		/// <summary>
		/// A null backing string reads as empty.
		/// </summary>
		public string ExternaSyslId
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
		/// Reads DateTime.MinValue when no creation time is held.
		/// </summary>
		public DateTime CreationTimeUtc
		{
			get => _creationTimeUtc ?? DateTime.MinValue;
			set => _creationTimeUtc = value;
		}

		/// <summary>
		/// Joins the parts with single spaces and trims only the ends: LastName A, FirstName B and
		/// an empty Patronymic give A B, but an empty FirstName leaves a double space inside.
		/// </summary>
		public string FullName => string.Format("{0} {1} {2}", LastName, FirstName, Patronymic).Trim(' ');

		/// <summary>
		/// Another FaceRecord is equal when the Ids match; any other object falls back to the base
		/// comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			var objAsFaceRecord = obj as FaceRecord;
			if (objAsFaceRecord != null)
			{
				return Id == objAsFaceRecord.Id;
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// A constant hash stays consistent with Id-based Equals even if the settable Id changes.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		/// <summary>
		/// Data saved without a creation time takes the modification time instead, which is
		/// DateTime.MinValue if that was absent too.
		/// </summary>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			if (!_creationTimeUtc.HasValue)
			{
				_creationTimeUtc = _modificationTimeUtc;
			}
		}
	}
}
