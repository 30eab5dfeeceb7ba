global using LogWrapper = Gate.VideoBridge.Log;
