/*
 * Event carrying a face id, its timestamp and a FIR byte array. The constructor stores the given
 * array reference as is, without copying it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using System.Windows;

namespace FaceVACSPlugin
{
	/// <summary>
	/// Базовый класс операции распознавания
	/// </summary>
	[Guid("FB32487F-8747-4939-B61E-3D1F1B6F2221")]
	[EventSaveable(EventSaveMode.Forbidden, "FaceVACSDetected", EventGenerationFrequency.Rare)]
	[EventLocalOnly]
	[Serializable]
	public class FaceRecognizedEvent : RawEvent
	{
		public FaceRecognizedEvent(DateTime timestamp, Guid faceId, byte[] fir)
		{
			this.EventTime = timestamp;
			this.FaceId = faceId;
			this.FIR = fir;
		}

		/// <summary>
		/// Image ID.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(0, true)]
		public Guid FaceId;

		/// <summary>
		/// FIR.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(1)]
		public byte[] FIR;
	}
}
