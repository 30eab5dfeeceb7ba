using System;

/// <summary>
/// Where the installed client is and which version it is, as its installer recorded them.
/// </summary>
public interface IClientVersionInfo
{
	string GetPath();

	System.Version GetVersion();
}
