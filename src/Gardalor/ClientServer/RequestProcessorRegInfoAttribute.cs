using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// What the server checks before it hands a binary request to its processor (RequestProcessor&lt;T&gt;,
    /// StreamedRequestProcessor&lt;T, TData&gt;): the client's authorisation, a loaded configuration, the licence,
    /// the client's version being the server's, and whether the processor may run while the server is in an
    /// incorrect state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class RequestProcessorRegInfoAttribute : Attribute
    {
        public bool NeedAuth { get; set; }

        public bool NeedConfig { get; set; }

        public bool NeedLicense { get; set; }

        public bool NeedSameVersion { get; set; }

        public bool CanExecuteWhenIncorrectState { get; set; }
    }
}
