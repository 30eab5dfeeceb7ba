using System;
using System.Runtime.InteropServices;

namespace FaceRecognition.Events
{
	/// <summary>
	/// the server started to fix the violation of the resemblance index
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	[Guid("3D0A5087-02CE-4FE7-A331-C03570A87DDD")]
	public class UpdatingInvalidIndicesEvent : UpdateDatabaseIndicesEvent
	{
		/// <summary>
		/// Progress report for an index repair; it carries the same three counts as the completion
		/// event and only its type tells them apart.
		/// </summary>
		public UpdatingInvalidIndicesEvent(int total, int success, int failed)
			: base(total, success, failed)
		{
		}
	}

	/// <summary>
	/// the server successfully fixed the violation of the resemblance index
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	[Guid("DF78396E-45AA-420A-8710-1FCBAE8A912F")]
	public class InvalidIndicesInDatabaseFixedEvent : UpdateDatabaseIndicesEvent
	{
		/// <summary>
		/// Final counts of an index repair; Failed may be non-zero even though the type is named as
		/// fixed.
		/// </summary>
		public InvalidIndicesInDatabaseFixedEvent(int total, int success, int failed)
			: base(total, success, failed)
		{
		}
	}
}
