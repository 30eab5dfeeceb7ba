// ReSharper disable once CheckNamespace

abstract class Response
{
	public abstract string Serialize();
}
