/*
 * Gender of a face with Unknown as zero, so a default value means undetermined; each Description
 * names a report string.
 */
using System.ComponentModel;

namespace FaceRecognition.Common
{
    /// <summary>
    /// Пол лица
    /// </summary>
    public enum FaceGender
    {
        [Description("FaceRecognitionPlugin.Reports.UnknownGender")]
        Unknown = 0,
        [Description("FaceRecognitionPlugin.Reports.Female")]
        Female = 1,
        [Description("FaceRecognitionPlugin.Reports.Male")]
        Male = 2
    }
}
