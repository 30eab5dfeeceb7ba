/*
 * Contract giving a per-channel maximum hole size, in days, as a double.
 */
using System;
using Gardalor.Config;

public interface IArchiveHoleSettings
{
	double GetArchiveMaxHoleSizeForDeepnessCalculationInDays(Guid channelId);
}
