using System;

namespace GUISDK.Reports
{
    /// <summary>
    /// A report that cannot be built from the given input or data; its message is shown to the user.
    /// </summary>
    public class ReportBuildingException : Exception
    {
        public ReportBuildingException(string message)
            : base(message)
        {
        }
    }
}
