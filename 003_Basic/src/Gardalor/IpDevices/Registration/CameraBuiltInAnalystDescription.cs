using System;

namespace Gardalor.IpDevices.Registration
{
    /// <summary>
    /// Describes an analytics built into a camera: its id, its name and what is told about it.
    /// A description gives them either through the properties (AnalystId, AnalystName, Description,
    /// AdditionalInfo) or through the methods (GetAnalystId, GetAnalystName or GetNameKey, ...); each
    /// method falls back to its property.
    /// </summary>
    public abstract class CameraBuiltInAnalystDescription
    {
        public Guid Id => GetAnalystId();

        public virtual Guid AnalystId => Guid.Empty;

        public virtual string AnalystName => GetNameKey();

        public virtual string Description => GetDescriptionKey();

        public virtual string AdditionalInfo => string.Empty;

        public virtual Guid GetAnalystId() => AnalystId;

        public virtual string GetAnalystName() => AnalystName;

        public virtual string GetAnalystDescription() => Description;

        public virtual string GetRemarks() => AdditionalInfo;

        /// <summary>Localization key of the name; none unless the description gives one.</summary>
        public virtual string GetNameKey() => null;

        /// <summary>Localization key of the description; none unless the description gives one.</summary>
        public virtual string GetDescriptionKey() => null;
    }
}
