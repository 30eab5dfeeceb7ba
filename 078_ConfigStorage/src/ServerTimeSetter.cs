// The clock the configuration store's averaged time is set on (TimeSynchronizer's ServerTimeSetter, the platform
// services' time provider) is 095's SystemClockController (the system's SetSystemTime with the UTC time given);
// ServerTimeSetter is an alias of it.
global using ServerTimeSetter = SystemClockController;
