/*
 * Turns a face-detection raw event into its transfer object; any other event type raises
 * UnsupportedEventException. The comma-separated group names become a list, the image bytes become
 * base64, and the remaining fields are copied across, with the face rectangle under Rec* names.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;
using System;
using FaceRecognition.Events.Dto;

namespace FaceRecognition.Events.Converter
{
    public class FaceEventsToDtoConverter : IEventToDtoConverter
    {
	    public EventDtoBase Convert(RawEvent rawEvent)
	    {
		    var faceDetectedNotifyEvent = rawEvent as FaceDetectedNotifyEvent;
		    if (faceDetectedNotifyEvent == null)
		    {
			    throw new UnsupportedEventException();
		    }

			var groups = GetGroups(faceDetectedNotifyEvent.Groups);
			// A null ImageBytes makes ToBase64String throw, so an event without an image gets no
			// base64 string.
			var base64String = faceDetectedNotifyEvent.ImageBytes == null
				? null
				: System.Convert.ToBase64String(faceDetectedNotifyEvent.ImageBytes);

			// Straight copy, except that FaceTop, FaceLeft, FaceHeight and FaceWidth land in
			// RecTop, RecLeft, RecHeight and RecWidth.
			var faceDetectedNotifyEventDto = new FaceDetectedNotifyEventDto()
			{
				FaceId = faceDetectedNotifyEvent.FaceId,
				EventTime = faceDetectedNotifyEvent.EventTime,
				IsIdentified = faceDetectedNotifyEvent.IsIdentified,
				LastName = faceDetectedNotifyEvent.LastName,
				FirstName = faceDetectedNotifyEvent.FirstName,
				Patronymic = faceDetectedNotifyEvent.Patronymic,
				AdditionalInfo = faceDetectedNotifyEvent.AdditionalInfo,
				Age = faceDetectedNotifyEvent.Age,
				Gender = faceDetectedNotifyEvent.Gender,
				Similarity = faceDetectedNotifyEvent.Similarity,
				Groups = groups,
				FaceImageBase64 = base64String,
				RecTop = faceDetectedNotifyEvent.FaceTop,
				RecLeft = faceDetectedNotifyEvent.FaceLeft,
				RecHeight = faceDetectedNotifyEvent.FaceHeight,
				RecWidth = faceDetectedNotifyEvent.FaceWidth,
				Emotion = faceDetectedNotifyEvent.Emotion
			};

			return faceDetectedNotifyEventDto;
	    }

		/// <summary>
		/// Empty entries are dropped before trimming, so the input A, ,B yields A, an empty string
		/// and B, because the blank entry is not empty until trimmed; a null string makes Split
		/// throw.
		/// </summary>
		private List<string> GetGroups(string groupsString)
		{
			return groupsString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).ToList();
		}
	}
}
