/*
 * Builds a capability profile whose constructor turns off wiper control on the loaded
 * capabilities, and which returns two fixed command code sets: a default one as primary and a
 * constant-valued one as secondary. Both sets are created once per profile instance and the same
 * instances are returned on every call.
 */
namespace CameraStreaming
{
    using System;
    using System.IO;

    class CameraCapabilityProfile : CapabilityProfileBase
    {
        private readonly CommandCodeSet primaryCodes = new DefaultCommandCodeSet();
        private readonly CommandCodeSet secondaryCodes = new NumericRangeProfile();

        /// <summary>
        /// Основной конструктор.
        /// Передает соответствующие параметры в базовый класс
        /// </summary>
        public CameraCapabilityProfile(Func<Stream> loadFile, String modelName)
          : base(loadFile, modelName)
        {
           // Runs after the base constructor, so this value replaces whatever the base class set
           // from the loaded file.
           Capabilities.WipersControlSupports = false;
        }

        public override CommandCodeSet PrimaryProfile()
        {
            return this.primaryCodes;
        }

        public override CommandCodeSet SecondaryProfile()
        {
            return this.secondaryCodes;
        }
    }

    /// <summary>
    /// Each getter returns a fixed constant and ignores all state, so every instance reports the
    /// same four codes.
    /// </summary>
    class NumericRangeProfile : CommandCodeSet
    {
        public override int GetPrimaryCode()
        {
            return 9;
        }

        public override Int32 GetSecondaryCode()
        {
            return 10;
        }

        public override int GetTertiaryCode()
        {
            return 5;
        }

        public override int GetQuaternaryCode()
        {
            return 6;
        }
    }
}
