/*
 * Declares an attribute that takes one string argument, which its constructor discards.
 */
using System;

class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string v)
	{
	}
}
