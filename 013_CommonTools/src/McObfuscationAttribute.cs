/*
 * An attribute whose constructor takes a string and keeps nothing, so the attribute carries no
 * data.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string value)
	{
	}
}
