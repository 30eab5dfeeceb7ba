/*
 * Flags for emotion groups that combine bitwise, for example Positive | Negative equals 5; Unknown
 * is zero, meaning no group is set.
 */
using System;
using System.ComponentModel;

namespace FaceRecognition
{
    [Flags]
    public enum SelectedEmotion
    {
        Unknown = 0,
        [Description("FaceRecognitionPlugin.Reports.PositiveEmotionsShort")]  Positive = 0x01,
        [Description("FaceRecognitionPlugin.Reports.NeutralEmotionsShort")]  Neutral = 0x02,
        [Description("FaceRecognitionPlugin.Reports.NegativeEmotionsShort")]  Negative = 0x04
    }
}
