/*
 * Returns the current UTC time as a string formatted by the ru-RU culture's conventions.
 */
using System;
using System.Globalization;

public class ServerTimeProcessor : ServerCommandProcessorBase
{
	private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("ru-RU");

	public override object Execute()
	{
		return DateTime.UtcNow.ToString(_culture);
	}
}
