// The 006 camera plug-ins (DevTypeRegistrar*.cs and the like) name the first-commit MediaStreamRegistrationExtensions
// MediaStreamRegistrar; their calls are mended in place to its RegisterIfKnownFormat / RegisterMediaStreams.
global using MediaStreamRegistrar = MediaStreamRegistrationExtensions;
