using System;

namespace MideDor.DevCon.Vivotek.Models.VivotekCam.Detection
{
    /// <summary>
    /// Type of information in an extention packet.
    /// </summary>
    public enum ExtensionContentType : byte
    {
        /// <summary>
        /// Application data extension type.
        /// </summary>
        ApplicationData = 1,
        /// <summary>
        /// Video text extension type.
        /// </summary>
        VideoText = 2,
        /// <summary>
        /// Other extantion type.
        /// </summary>
        Reserved = 3
    }

    /// <summary>
    /// Content/Length tag in an extention packet.
    /// </summary>
    public enum ExtensionContentDataLenTag : byte
    {
        /// <summary>
        /// Extention contains content.
        /// </summary>
        Content = 0,
        /// <summary>
        /// Extention contains information length.
        /// </summary>
        InformationLength = 1
    }
}
