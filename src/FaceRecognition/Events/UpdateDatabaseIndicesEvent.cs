/*
 * Abstract status event that passes false to its base and carries total, success and failed
 * counts. The counts are stored as given, with no check that Success and Failed add up to Total.
 */
using System;

namespace FaceRecognition.Events
{
	/// <summary>
	/// Update face indixes event
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class UpdateDatabaseIndicesEvent : ServerStatusEvent
	{
		private readonly int _total;
		private readonly int _success;
		private readonly int _failed;

		protected UpdateDatabaseIndicesEvent(int total, int success, int failed)
			: base(false)
		{
			_total = total;
			_success = success;
			_failed = failed;
		}

		public int Total => _total;
		public int Success => _success;
		public int Failed => _failed;
	}
}
