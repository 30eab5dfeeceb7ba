/*
 * Declares an attribute whose constructor takes one string argument and discards it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string _)
	{
	}
}
