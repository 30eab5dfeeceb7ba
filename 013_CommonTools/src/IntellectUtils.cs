/*
 * Runs delegates while discarding their exceptions: TryInvoke reports success as a bool, and
 * ExecuteSafe runs one action per parameter and returns the exceptions it caught.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public static class IntellectUtils
{
	public static bool TryInvoke(Action action)
	{
		if (action == null)
			throw new ArgumentNullException("action");

		try
		{
			action.Invoke();
			return true;
		}
		catch (Exception)
		{
			// ignore
			return false;
		}
	}

	public static IList<Exception> ExecuteSafe<T>(IEnumerable<T> parameters, Action<T> action)
	{
		if (parameters == null)
			throw new ArgumentNullException("parameters");
		if (action == null)
			throw new ArgumentNullException("action");

		var exceptions = new List<Exception>();
		// A failing item does not stop the loop, so later items still run; the returned list is
		// empty when nothing threw.
		foreach (var param in parameters)
		{
			try
			{
				action(param);
			}
			catch (Exception e)
			{
				exceptions.Add(e);
			}
		}

		return exceptions;
	}
}
