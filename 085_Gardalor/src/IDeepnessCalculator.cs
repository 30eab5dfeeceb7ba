/*
 * Returns, for each channel Guid, a maximum hole size in days as a double.
 */
using System;

public interface IDeepnessCalculator
{
    double GetArchiveMaxHoleSizeForDeepnessCalculationInDays(Guid channelId);
}
