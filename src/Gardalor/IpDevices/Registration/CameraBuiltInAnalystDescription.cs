using System;

namespace Gardalor.IpDevices.Registration
{
    /// <summary>
    /// Describes an analytics built into a camera: its id, its name and what is told about it.
    /// A description gives them either through AnalystId, AnalystName, Description and AdditionalInfo or
    /// through GetAnalystId, GetAnalystName (or GetNameKey), GetAnalystDescription (or GetDescriptionKey) and
    /// GetRemarks; each Get... method falls back to its counterpart.
    /// </summary>
    public abstract class CameraBuiltInAnalystDescription
    {
        public Guid Id => GetAnalystId();

        public virtual Guid AnalystId() => Guid.Empty;

        public virtual string AnalystName() => GetNameKey();

        public virtual string Description() => GetDescriptionKey();

        public virtual string AdditionalInfo() => string.Empty;

        public virtual Guid GetAnalystId() => AnalystId();

        public virtual string GetAnalystName() => AnalystName();

        public virtual string GetAnalystDescription() => Description();

        public virtual string GetRemarks() => AdditionalInfo();

        /// <summary>Localization key of the name; none unless the description gives one.</summary>
        public virtual string GetNameKey() => null;

        /// <summary>Localization key of the description; none unless the description gives one.</summary>
        public virtual string GetDescriptionKey() => null;
    }
}
