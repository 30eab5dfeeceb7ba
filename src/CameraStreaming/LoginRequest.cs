/*
 * Two data classes that Newtonsoft.Json turns into request bodies. One carries a user name, a
 * password and a client type. The other wraps a remote call: a method name, a parameter object of
 * any shape, a numeric id and a session value of any shape. Each property is bound to a fixed
 * lowercase JSON key, so the C# names can change without changing the JSON that is sent.
 */
using System.Web;

namespace CameraStreaming
{
    public class LoginRequest
    {
        private string userName;

        private string password;

        private string clientType;
        /// <summary>
        /// Serialized under the key "userName"; the remote side sees only this key, never the C#
        /// property name.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("userName")]
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("password")]
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("clientType")]
        public string ClientType
        {
            get
            {
                return this.clientType;
            }
            set
            {
                this.clientType = value;
            }
        }
    }

    public class RpcRequest
    {
        private string method;
        /// <summary>
        /// Typed as object so that any serializable shape, such as an anonymous object, a
        /// dictionary or a DTO, can be written out under "params".
        /// </summary>
        private object parameters;
        private long id;
        /// <summary>
        /// Typed as object so that whatever session value came back earlier can be echoed as is;
        /// with default serializer settings a null session is written as JSON null rather than left
        /// out.
        /// </summary>
        private object session;
        [Newtonsoft.Json.JsonPropertyAttribute("method")]
        public string Method
        {
            get
            {
                return this.method;
            }
            set
            {
                this.method = value;
            }
        }

        /// <summary>
        /// The C# property is Params and the field is parameters, but the JSON key is "params".
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("params")]
        public object Params
        {
            get
            {
                return this.parameters;
            }
            set
            {
                this.parameters = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("id")]
        public long Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("session")]
        public object Session
        {
            get
            {
                return this.session;
            }
            set
            {
                this.session = value;
            }
        }
    }
}
