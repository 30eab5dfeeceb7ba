// The Calvara analyst's names for classes built under other names (see README).
global using PluginAnalystBase = CarPlateAnalyst;
global using MotionFrame = MotionSnapshot;
global using VitXmlFeature = PlateRecognition.Server.Calvara.Features.FeatureXml.CalvaraXmlFeature;
global using ServersCalvaraCountriesParser = PlateRecognition.Server.Calvara.ServersVitCountriesParser;
