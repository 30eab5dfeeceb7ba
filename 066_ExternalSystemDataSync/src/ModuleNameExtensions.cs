/*
 * Maps a configured module name to a face module kind: Basic to Basic, Expert to Complete and
 * Light to Light. Any other value throws ArgumentOutOfRangeException.
 */
using System;
using ExternalSystemDataSync.Rest;
using ExternalSystemDataSync.Settings;

internal static class ModuleNameExtensions
{
	public static FaceModule ToFaceModule(this ModuleName moduleName)
	{
		switch (moduleName)
		{
			case ModuleName.FaceModuleBasic:
				return FaceModule.Basic;
				
			case ModuleName.FaceModuleExpert:
				return FaceModule.Complete;
				
			case ModuleName.FaceModuleLight:
				return FaceModule.Light;
				
			default:
				throw new ArgumentOutOfRangeException(nameof(moduleName), moduleName, null);
		}
	}
}
