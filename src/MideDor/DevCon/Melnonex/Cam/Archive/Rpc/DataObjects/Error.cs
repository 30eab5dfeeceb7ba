namespace MideDor.DevCon.Melnonex.Cam.Archive.Rpc.DataObjects
{
    /// <summary>
    /// Error object of an RPC reply; the code is a long so large values do not overflow.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        [Newtonsoft.Json.JsonPropertyAttribute("code")]
        public long Code { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [Newtonsoft.Json.JsonPropertyAttribute("message")]
        public string Message { get; set; }
    }
}
