using System;
using System.Collections.Generic;

/// <summary>
/// The model names of the Arecont Vision compatible types (006 ArecontVisionPlugin adds its type's name here).
/// </summary>
public static class ArecontCompatPlugin
{
	public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();
}
