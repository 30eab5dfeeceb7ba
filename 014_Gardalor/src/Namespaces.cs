// Namespaces 014's files name in using directives that hold no type of the build.
namespace Obfuscation { }
namespace UPnP.Common.PlatformServices { }
