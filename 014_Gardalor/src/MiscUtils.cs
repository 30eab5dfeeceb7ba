using System;
using System.Diagnostics;
using System.IO;

/// <summary>Starts a program that is installed in the Program Files folder.</summary>
internal static class MiscUtils
{
	internal static void StartProcessFromProgramFilesDirectory(object owner, string fileName)
	{
		Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), fileName));
	}
}
