// VideoResolution3, as the 006 drivers name a frame size they read from a camera (`new VideoResolution3(width, height)`),
// is 003's Gardalor.IpDevices.Util.Resolution.
global using VideoResolution3 = Gardalor.IpDevices.Util.Resolution;
