/*
 * Declares an attribute taking one string argument, which it discards.
 */
using System;

class McObfuscationAttribute : Attribute
{ 
	public McObfuscationAttribute(string employeeComment) {}
}
