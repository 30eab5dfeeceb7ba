/*
 * Supplies one maximum archive hole size, in days, for deepness calculation, read from the archive
 * configuration held since construction.
 */
using System;
using IArchiveMaxHoleResolver = global::IDeepnessCalculator;

namespace SelvoTra
{
    class ArchivePlayerMaxHoleResolver : IArchiveMaxHoleResolver
    {
        private readonly Gardalor.Archiving.ArchiveConfig _archiveConfig;

        public ArchivePlayerMaxHoleResolver(Gardalor.Archiving.ArchiveConfig archiveConfig)
        {
            _archiveConfig = archiveConfig;
        }

        /// <summary>
        /// The channel id is ignored, so every channel gets the same configured value.
        /// </summary>
        public double GetArchiveMaxHoleSizeForDeepnessCalculationInDays(Guid channelId)
        {
            return _archiveConfig.ArchiveMaxHoleSizeForDeepnessCalculationInDays;
        }
    }
}
