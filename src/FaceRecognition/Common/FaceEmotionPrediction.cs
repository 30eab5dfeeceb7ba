/*
 * Wraps a three-value score array and derives from it the top emotion, its score and a short text
 * label.
 */
using System;

namespace FaceRecognition.Common
{
	[Serializable]
	[GardalorSerializable]
	public sealed class FaceEmotionPrediction
	{
		public float[] EmotionPrediction { get; }

		public FaceEmotionPrediction(float[] emotionPrediction)
		{
			EmotionPrediction = emotionPrediction;
		}

		/// <summary>
		/// Each access reruns GetEmotion, so both properties rescan the array, and each throws when
		/// the array does not hold exactly three values.
		/// </summary>
		public FaceEmotion Emotion => GetEmotion(EmotionPrediction).Item1;
		public double EmotionConfidence => GetEmotion(EmotionPrediction).Item2;

		public override string ToString()
		{
			var _emotionConfidence = Math.Round(EmotionConfidence, 3);

			// Any value other than the three tested prints as Neutral.
			if (Emotion == FaceEmotion.Happiness)
			{
				return $"Happy({_emotionConfidence})";
			}

			if (Emotion == FaceEmotion.Sadness)
			{
				return $"Sad({_emotionConfidence})";
			}

			if (Emotion == FaceEmotion.Unknown)
			{
				return $"Unknown({_emotionConfidence})";
			}

			return $"Neutral({_emotionConfidence})";
		}

		/// <summary>
		/// Sums the scores and takes the first highest one, so ties keep the earlier index; the
		/// emotion is numbered index+1. A sum below 0.5 returns Unknown with 0. For example,
		/// [0.1,0.7,0.2] sums to 1.0, picks index 1 and returns (FaceEmotion)2 with 0.7.
		/// </summary>
		private static Tuple<FaceEmotion, double> GetEmotion(float[] prediction)
		{
			if (prediction.Length != 3)
			{
				throw new ArgumentOutOfRangeException($"Expected array of size 3 got {prediction.Length}");
			}
			
			float maxValue = float.MinValue;
			int maxIndex = 0;
			float sumVal = 0;

			for (int i = 0; i < prediction.Length; i++)
			{
				float elem = prediction[i];
				sumVal += elem;
				if (elem <= maxValue) continue;
				maxValue = elem;
				maxIndex = i;
			}
			if (sumVal < 0.5)
			{
				return new Tuple<FaceEmotion, double>(FaceEmotion.Unknown, 0);
			}

			return new Tuple<FaceEmotion, double>((FaceEmotion) (maxIndex + 1), maxValue);
		}
	}
}
