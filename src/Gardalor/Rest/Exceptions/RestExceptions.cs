using System;

namespace Gardalor.Rest.Exceptions
{
	/// <summary>
	/// The requested REST resource does not exist (answered with 404).
	/// </summary>
	public class RestNotFoundException : Exception
	{
		public RestNotFoundException()
		{
		}

		public RestNotFoundException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The user may not use the REST resource (answered with 403).
	/// </summary>
	public class RestForbiddenException : Exception
	{
	}

	/// <summary>
	/// The request's body or parameters are not valid (answered with 400).
	/// </summary>
	public class RestParsingException : Exception
	{
		public RestParsingException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The request cannot be carried out for another reason (answered with 400).
	/// </summary>
	public class RestUnknownException : Exception
	{
		public RestUnknownException(string message)
			: base(message)
		{
		}
	}
}
