using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A request answered with one object, about the object whose id it carries (Guid.Empty when the request is
	/// about the server itself).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class SingleObjectRequest : ServerRequest
	{
		protected SingleObjectRequest(ServerUrls serverUrls, Guid objectId, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
			ObjectId = objectId;
		}

		public Guid ObjectId { get; }
	}
}
