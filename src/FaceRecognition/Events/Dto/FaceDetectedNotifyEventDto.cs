/*
 * Internal transfer object for a face-detection event, tagged with the fixed name
 * FaceDetectedNotifyEvent passed to its base.
 */
using Gardalor.Events.Dto;
using System;
using System.Collections.Generic;

namespace FaceRecognition.Events.Dto
{
	[Serializable]
	[GardalorSerializable]
	class FaceDetectedNotifyEventDto : EventDtoBase
	{
		public FaceDetectedNotifyEventDto()
			: base("FaceDetectedNotifyEvent")
		{
		}
		
		public Guid FaceId { get; set; }
		public DateTime EventTime { get; set; }
		public bool IsIdentified { get; set; }

		public string LastName { get; set; }
		public string FirstName { get; set; }
		public string Patronymic { get; set; }
		public string AdditionalInfo { get; set; }
		public int Age { get; set; }
		public int Gender { get; set; }
		public double Similarity { get; set; }

		/// <summary>
		/// Group names arrive already split and trimmed by the converter, and FaceImageBase64 is
		/// null when the event carried no image.
		/// </summary>
		public List<string> Groups { get; set; }
		public string FaceImageBase64 { get; set; }

		/// <summary>
		/// Copied from the event's FaceTop, FaceLeft, FaceWidth and FaceHeight.
		/// </summary>
		public double RecTop { get; set; }
		public double RecLeft { get; set; }
		public double RecWidth { get; set; }
		public double RecHeight { get; set; }
		public int Emotion { get; set; }
	}
}
