using System.ComponentModel;

namespace FaceRecognition.Common
{
    /// <summary>
    /// Эмоции лица
    /// </summary>
    public enum FaceEmotion
    {
        /// <summary>
        /// Эмоция не определена
        /// </summary>
        [Description("FaceRecognitionPlugin.Reports.UnknownEmotion")]
        Unknown = 0,

        /// <summary>
        /// Нейтральное
        /// </summary>
        [Description("FaceRecognitionPlugin.Reports.NeutralEmotion")]
        Neutral = 1,

        /// <summary>
        /// Счастье
        /// </summary>
        [Description("FaceRecognitionPlugin.Reports.PositiveEmotion")]
        Happiness = 2,

        /// <summary>
        /// Грусть
        /// </summary>
		[Description("FaceRecognitionPlugin.Reports.NegativeEmotion")]
        Sadness = 3,//Sadness - грусть и Anger - злость
    }
}
