using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Registers a raw (HTTP) request processor: requests whose path starts with RequestName are served by a
    /// new RequestProcessorType. A processor needs an authorised user unless NeedAuth is false; it needs the
    /// licence only where NeedLicense is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RawRequestProcessorRegInfoAttribute : Attribute
    {
        public RawRequestProcessorRegInfoAttribute()
        {
            NeedAuth = true;
        }

        public string RequestName { get; set; }

        public Type RequestProcessorType { get; set; }

        public bool NeedAuth { get; set; }

        public bool NeedLicense { get; set; }
    }
}
