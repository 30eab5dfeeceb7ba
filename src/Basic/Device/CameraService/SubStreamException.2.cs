/*
 * Defines SubStreamException, an ApplicationException with the usual empty, message and
 * inner-exception constructors. The protected serialization constructor together with
 * [Serializable] lets instances be rebuilt from SerializationInfo.
 */
using System;

namespace Basic.Device.CameraService
{
    [Serializable]
    public class SubStreamException : ApplicationException
    {
        public SubStreamException()
            : base()
        {
        }

        public SubStreamException(string message)
            : base(message)
        {
        }

        public SubStreamException(
            string message,
            Exception inner
        )
            : base(message, inner)
        {
        }

        /// <summary>
        /// The formatter calls this during deserialization. No fields are added here, so the base
        /// class restores all the state.
        /// </summary>
        protected SubStreamException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context)
        {
        }
    }
}
