/// <summary>
/// How an HTTP request to a device authenticates: Basic sends its header at once, Digest answers the device's
/// challenge, BaseDigest leaves the choice to the framework (whichever the device asks for).
/// </summary>
public enum WebRequestAuthenticationType
{
	Basic,
	Digest,
	BaseDigest,
}
