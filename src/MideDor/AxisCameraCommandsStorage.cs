using System;

namespace MideDor
{
    /// <summary>
    /// The two IStringStorage members the Axis command sender lacks: its keys are the camera's CGI paths, so a value
    /// is read with a GET of the path (the default when the camera gives no answer) and written by posting it there.
    /// </summary>
    partial class AxisCameraCommands
    {
        public String ReadValueOrDefault(String url, String defaultValue)
        {
            var value = ReadValue(url);
            return String.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public void WriteValue(String url, String value)
        {
            PostAndRead(url, value);
        }
    }
}
