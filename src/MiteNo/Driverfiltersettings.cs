/*
 * Serializable driver filter. When serialized data lacks either field, the nullable flag and the
 * OnDeserialized fallback still give usable defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiteNo
{
	[GardalorSerializable]
	[Serializable]
	internal class DriverFilterSettings
	{
		public bool AllowAllDevices
		{
			get
			{
				bool? allowAllDevices = _allowAllDevices;

				// A deserialized object whose data lacks the flag has null here, because field
				// initializers don't run, so it allows all devices.
				return !allowAllDevices.HasValue || allowAllDevices.GetValueOrDefault();
			}
			set
			{
				_allowAllDevices = value;
			}
		}

		public List<Guid> AllowedDevices => _allowedDevices;

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// This keeps AllowedDevices non-null when the serialized data has no device list.
			if (_allowedDevices == null)
			{
				_allowedDevices = new List<Guid>();
			}
		}

		[OptionalField]
		private bool? _allowAllDevices = true;

		[OptionalField]
		private List<Guid> _allowedDevices = new List<Guid>();
	}
}
