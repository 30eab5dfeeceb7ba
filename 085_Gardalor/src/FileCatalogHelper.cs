using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Вспомогательные методы для <see cref="IFileCatalog"/>
/// </summary>
internal static class FileCatalogHelper
{
	/// <summary>
	/// Групирует и сортирует кеши по описанию
	/// </summary>
	public static IEnumerable<List<IFileCatalog>>
		GroupByDescription(IEnumerable<IFileCatalog> caches)
	{
		// Caches are grouped by the whole description key, so every list holds only caches that
		// share that key.
		var sortedList = (
			from cacheForOneDescription in caches
			group cacheForOneDescription by cacheForOneDescription.Description._iMJbKRydhURCs0T4nReM95XaVsb
			into cacheForOneDescriptions
			select cacheForOneDescriptions.ToList()).ToList();

		// Each group is ordered by ascending minimum archive depth, so its last element has the
		// greatest depth in the group.
		sortedList.ForEach(
			cacheForOneDescriptions => cacheForOneDescriptions.Sort((a, b) => CompareByArchiveDepth(a, b)));

		// Groups are ordered by the depth of their last element; this relies on the per-group sort
		// having run first.
		sortedList.Sort((first, second) => CompareByArchiveDepth(first.Last(), second.Last()));

		return sortedList;
	}

	/// <summary>
	/// Получает кеш по номеру
	/// </summary>
	public static IFileCatalog FindUniqueEntry(List<IFileCatalog> sortedCaches, int descriptionNumber)
	{
		// Only the first cache with this number is taken; later caches with the same number are
		// ignored.
		var firstElement = sortedCaches.FirstOrDefault(a => a.Description._jZogQUxd07AAn6I91OCvNW9nweq == descriptionNumber);

		if (firstElement == null)
		{
			return null;
		}

		// The cache is refused when any cache with a lower number must be removed before it, so
		// lower numbers keep precedence.
		if (sortedCaches.Where(a => a.Description._jZogQUxd07AAn6I91OCvNW9nweq < descriptionNumber).Any(a => MustBeRemovedBefore(firstElement, a)))
		{
			return null;
		}

		return firstElement;
	}

	/// <summary>
	/// Сравнивает кеши по минимальной глубине архива
	/// </summary>
	private static int CompareByArchiveDepth(IFileCatalog a, IFileCatalog b)
	{
		// Ascending order of minimum archive depth; equal depths give zero, and List.Sort does not
		// keep their original order.
		return a._1xPTeuzDtxAAes3izIbUhBk2i8n._xczcXu4xTOWyGxIitB3t8nRPRDo.CompareTo(b._1xPTeuzDtxAAes3izIbUhBk2i8n._xczcXu4xTOWyGxIitB3t8nRPRDo);
	}

	/// <summary>
	/// Время удаления последнего кеша <see paramref="a"/>, меньше либо равно чем время условного начала времени
	/// кеша <see paramref="b"/> 
	/// </summary>
	/// <param name="a">
	/// Кеш, который требуется удалить, что бы освободилось место под новый 
	/// </param>
	/// <param name="b">
	/// Кеш, для которого нужно место
	/// </param>
	private static bool MustBeRemovedBefore(
		IFileCatalog a, IFileCatalog b)
	{
		// The three times are copied out under each cache's own lock, so only one lock is held at
		// a time.
		DateTime bStartNoGapTimeUtc;
		DateTime bEndNoGapTimeUtc;
		DateTime removeTimeUtc;

		lock (b._SP73k0Y2C7zDYXeRuuIZ4ruXOin)
		{
			// An empty cache has no time range and never forces removal.
			if (b.Count == 0)
			{
				return false;
			}

			bStartNoGapTimeUtc = b._wo67YhbV5L7kugtyl6l7N3P4vce.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._l3k9Mg6cuPNBkosfTEqz8Ladbh9A._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
			bEndNoGapTimeUtc = b._wo67YhbV5L7kugtyl6l7N3P4vce.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._D4CqJchAbQbQ7P1agAh7RjGyPlg._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
		}

		lock (a._SP73k0Y2C7zDYXeRuuIZ4ruXOin)
		{
			if (a.Count == 0)
			{
				return false;
			}

			removeTimeUtc = a._wo67YhbV5L7kugtyl6l7N3P4vce.Record._CoOAfOqUYuqxgaJ8FDc6Z899UFm._D4CqJchAbQbQ7P1agAh7RjGyPlg._4rnxCFYMYKoBKKkUhMzKGnwP8aW;
		}

		// True when the removal time of a is not before the start or the end of b. Example: b
		// covers 10:00 to 12:00 and a ends at 11:00; 10:00 <= 11:00, so the result is true.
		return bStartNoGapTimeUtc <= removeTimeUtc || bEndNoGapTimeUtc <= removeTimeUtc;
	}
}
