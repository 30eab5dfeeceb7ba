/*
 * Age range choices whose numeric values are each range's upper age bound, for example Adult is
 * 30; None is zero with an empty description.
 */
using System.ComponentModel;

namespace FaceRecognition
{
    public enum SelectedAgeRangeUpperValue
    {
        [Description("")] None = 0,
        [Description("FaceRecognitionPlugin.Reports.Young")]  Young = 18,
        [Description("FaceRecognitionPlugin.Reports.Adult")] Adult = 30,
        [Description("FaceRecognitionPlugin.Reports.MiddleAge")] MiddleAged = 45,
        [Description("FaceRecognitionPlugin.Reports.Old")] Senior = 100
    }
}
