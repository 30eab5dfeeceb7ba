/*
 * Declares an attribute whose constructor accepts a string and discards it.
 */
using System;
using System.Runtime.CompilerServices;

internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string value)
	{
	}
}
