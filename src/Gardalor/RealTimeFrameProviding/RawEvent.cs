using System;
using System.Reflection;
using Gardalor.Events;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An event as a device, detector or plug-in raises it: its time, a comment, and the fields its type declares.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class RawEvent
    {
        protected RawEvent()
        {
            EventTime = DateTime.UtcNow;
        }

        public DateTime EventTime { get; set; }

        public string Comment { get; set; }

        /// <summary>The text shown for the event: by default the name its type is given.</summary>
        public virtual EventTextDescription GetDescription(IToStringConverter converter)
        {
            var name = GetType().GetCustomAttribute<EventLocalizedNameAttribute>(false);
            return new EventTextDescription(name != null ? name.Name : GetType().Name);
        }

        /// <summary>What the event carries besides its fields (pictures and the like); none by default.</summary>
        public virtual object GetAttachments()
        {
            return null;
        }
    }
}
