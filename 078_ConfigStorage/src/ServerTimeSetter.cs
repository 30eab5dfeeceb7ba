// The clock the configuration store's averaged time is set on (TimeSynchronizer's ServerTimeSetter, the platform
// services' time provider) is 095's first-commit SystemClockController: the same work (the system's SetSystemTime with
// the UTC time given). The written ServerTimeSetter class that did it was removed; the name stays as an alias.
global using ServerTimeSetter = SystemClockController;
