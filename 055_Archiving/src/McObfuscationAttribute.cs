/*
 * Attribute taking a string, allowed on types, members, delegates and parameters; the constructor
 * ignores its argument and stores nothing.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Event)]
internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string value)
	{
	}
}
