namespace Gardalor.ClientServer.RawProcessors.ExternalCommands
{
	/// <summary>
	/// The codes of the external commands' answers (HttpResponseProcessor): the body carries the number, the HTTP
	/// status comes from the processor's map. Success is 0, as a null result's answer says.
	/// </summary>
	public enum McOldLegacyStatusCode
	{
		Success = 0,
		BadRequest = 1,
		UnknownCommand = 2,
		ClientNotFound = 3,
		InternalError = 4
	}
}
