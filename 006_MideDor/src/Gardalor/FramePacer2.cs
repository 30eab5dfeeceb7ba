// FramePacer2, as the 006 drivers' poll loops name it (AlarmFrameProvider, KenoMdClient, PlateEventProvider, ...): 003's
// Throttle, the loop pacer made on a period in ms whose wait sleeps what is left of that period since the last pass.
global using FramePacer2 = Throttle;
// DelayTimer, as the Milesight analysts' poll loops name the same pacer (AnalystBase.cs, MilesightCamEventsFrameProvider.cs).
global using DelayTimer = Throttle;
