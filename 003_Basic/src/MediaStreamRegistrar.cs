// The 006 camera plug-ins (DevTypeRegistrar*.cs and the like) name MediaStreamRegistrationExtensions
// MediaStreamRegistrar; they call its RegisterIfKnownFormat / RegisterMediaStreams.
global using MediaStreamRegistrar = MediaStreamRegistrationExtensions;
