using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.NewArchive;

/// <summary>
/// Информацию об архивах, которую нужно будет передать в SDK
/// </summary>
public class RemoteArchiveInfo : IEquatable<RemoteArchiveInfo>
{
	/// <summary>
	/// Информация об авторизации
	/// </summary>
	public AuthInfo AuthInfo { get; private set; }

	/// <summary>
	/// Адреса сервера
	/// </summary>
	public ServerUrls Servers { get; private set; }

	/// <summary>
	/// Тип архива
	/// </summary>
	public ArchiveTypes ArchiveKind { get; private set; }

	/// <summary>
	/// Задержка между текущим временем и самым последним архивом на сервере
	/// </summary>
	public int Rank { get; private set; }

	/// <summary>
	/// Допустимое отклонение времени в секундах (не меньше 15)
	/// </summary>
	public int LeadSeconds { get; private set; }

	public RemoteArchiveInfo(ServerUrls servers, ArchiveTypes archiveKind, AuthInfo authInfo, int rank, int leadSeconds)
	{
		Servers = servers;
		AuthInfo = authInfo;
		ArchiveKind = archiveKind;
		Rank = rank;
		// Values below 15 are raised to 15, e.g. 5 becomes 15, so the controller's tolerance is
		// never under 15 seconds.
		LeadSeconds = Math.Max(15, leadSeconds);
	}
	/// <summary>
	/// Equality depends only on servers and archive kind; auth info, rank and lead are ignored, and
	/// GetHashCode is not overridden to match.
	/// </summary>
	public bool Equals(RemoteArchiveInfo other)
	{
		if (other == null)
			return false;

		return other.Servers.Equals(Servers) &&
		       ArchiveKind == other.ArchiveKind;
	}
}
