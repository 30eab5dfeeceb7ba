namespace Gardalor.Rest
{
	using Gardalor.Rest.Exceptions;
	using Gardalor.Rest.User;

	/// <summary>
	/// A resource of the REST API that a resolver found for a request's path: it answers the HTTP methods it
	/// overrides (GET, POST, PUT with the request's body, DELETE) for the user and query parameters the controller
	/// sets; a method it does not answer is not found.
	/// </summary>
	public abstract class RestResource
	{
		public UserInfo UserInfo { get; set; }

		public IRestQueryLineParameters RequestQueryParameters { get; set; }

		public virtual object Get()
		{
			throw new RestNotFoundException();
		}

		public virtual object Post(string requestContent)
		{
			throw new RestNotFoundException();
		}

		public virtual object Put(string requestContent)
		{
			throw new RestNotFoundException();
		}

		public virtual void Delete()
		{
			throw new RestNotFoundException();
		}
	}

	/// <summary>
	/// Finds the resource a REST path names; false when the path is not one of its resources.
	/// </summary>
	public interface IRestResourcesResolver
	{
		bool TryResolveResourceByResourcePath(string restResourcePath, out RestResource restResource);
	}

	/// <summary>
	/// The query parameters of a REST request, read by name; a missing or malformed one is a parsing error.
	/// </summary>
	public interface IRestQueryLineParameters
	{
		bool Contains(string parameterName);

		int GetAsInteger(string parameterName);

		bool GetAsBoolean(string parameterName);

		string GetAsString(string parameterName);
	}
}
