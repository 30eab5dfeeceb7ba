/*
 * Login reply body: the JSON "error" and "token" fields deserialize into Error and Token.
 */
using Newtonsoft.Json;

namespace MideDor.DevCon.Melnonex.Cam.Archive.Rpc.DataObjects
{
    public class RpcLoginBodyObject : CameraStreaming.RpcBodyObjectBase
    {
        [JsonProperty("error")]
        public Error Error { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
