/*
 * Attribute whose constructor takes one string argument and stores nothing.
 */
using System;

class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string methodToCallInLoader)
	{
	}
}
