/*
 * Exception type for when frames cannot be taken from a substream. It adds nothing to
 * ApplicationException and only passes arguments through its four constructors, including the
 * protected one that [Serializable] uses to rebuild it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.CameraService
{
    /// <summary>
    /// Исключение, которое выбрасывается, когда нет возможности забрать кадры из субпотока 
    /// </summary>
    [Serializable]
    public class SubStreamException : ApplicationException
    {
        public SubStreamException()
        {
        }

        public SubStreamException(string message)
            : base(message)
        {
        }

        public SubStreamException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected SubStreamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
