// The namespace that the VeldeDor camera's sound output connection (VeldeDorPlaybackManager.cs) imports ("using")
// while no file declares it: declared here so that the directive resolves (the digest names it took from there are
// 003's HttpAuthenticator and AuthenticationProvider).
namespace DevCon.Tmp.Foundation.Net { }
