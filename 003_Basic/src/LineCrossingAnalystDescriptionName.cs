// The line-crossing description under the name the camera plug-ins create it by (the same id AnalystId1 and key).
global using LineCrossingAnalystDescription = LineCrossingDetectionAnalystDescription;
