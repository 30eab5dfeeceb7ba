/*
 * Attribute whose constructor takes a name string and stores none of it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string name)
	{
	}
}
