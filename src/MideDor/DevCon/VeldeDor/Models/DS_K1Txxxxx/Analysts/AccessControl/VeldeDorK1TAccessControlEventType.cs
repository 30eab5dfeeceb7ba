namespace MideDor.DevCon.VeldeDor.Models.DS_K1Txxxxx.Analysts.AccessControl
{
    /// <summary>
    /// Veldedor device event type.
    /// </summary>
    internal enum VeldeDorK1TAccessControlEventType : int
    {
        /// <summary>
        /// Code:1 Card authentication complete.
        /// </summary>
        CardAuthenticationComplete = 1,
        /// <summary>
        /// Code:6 No permission.
        /// </summary>
        CardNoPermission = 6,
        /// <summary>
        /// Code:7 Invalid period.
        /// </summary>
        CardInvalidSwipingTime = 7,
        /// <summary>
        /// Code:8 Card expired.
        /// </summary>
        CardExpired = 8,
        /// <summary>
        /// Code:9 Authentication failed (Cause unknown).
        /// </summary>
        CardUnknown = 9,
        /// <summary>
        /// Code:75 Face authentication completed.
        /// </summary>
        FaceAuthenticationComplete = 75,
        /// <summary>
        /// Code:76 Face authentication failed.
        /// </summary>
        FaceAuthenticationFailed = 76,
        /// <summary>
        /// Code:77 Employee ID+Face authentication completed.
        /// </summary>
        EmployeeIdAndFaceAuthenticationComplete = 77,
        /// <summary>
        /// Code:78 Employee ID+Face authentication failed.
        /// </summary>
        EmployeeIdAndFaceAuthenticationFailed = 78,
        /// <summary>
        /// Code:79 Employee ID+Face authentication timed out.
        /// </summary>
        EmployeeIdAndFaceAuthenticationTimedOut = 79,
        /// <summary>
        /// Code:80 Face recognition failed.
        /// </summary>
        FaceRecognitionFailed = 80,
        /// <summary>
        /// Code:153 Combined authentication completed.
        /// </summary>
        CombinedAuthenticationComplete = 153,
        /// <summary>
        /// Code:154 Combined authentication timed out.
        /// </summary>
        CombinedAuthenticationTimedOut = 154,
    }
}
