using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Вспомогательные методы для <see cref="DescriptionFilesCache"/>
/// </summary>
internal static class FileCatalogHelper
{
	/// <summary>
	/// Групирует и сортирует кеши по описанию
	/// </summary>
	public static IEnumerable<List<DescriptionFilesCache>>
		GroupByDescription(IEnumerable<DescriptionFilesCache> caches)
	{
		// Caches are grouped by the whole description key, so every list holds only caches that
		// share that key.
		var sortedList = (
			from cacheForOneDescription in caches
			group cacheForOneDescription by cacheForOneDescription.GetMediaKey().ArchiveKey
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
	public static DescriptionFilesCache FindUniqueEntry(List<DescriptionFilesCache> sortedCaches, int descriptionNumber)
	{
		// Only the first cache with this number is taken; later caches with the same number are
		// ignored.
		var firstElement = sortedCaches.FirstOrDefault(a => a.GetMediaKey().Index == descriptionNumber);

		if (firstElement == null)
		{
			return null;
		}

		// The cache is refused when any cache with a lower number must be removed before it, so
		// lower numbers keep precedence.
		if (sortedCaches.Where(a => a.GetMediaKey().Index < descriptionNumber).Any(a => MustBeRemovedBefore(firstElement, a)))
		{
			return null;
		}

		return firstElement;
	}

	/// <summary>
	/// Сравнивает кеши по минимальной глубине архива
	/// </summary>
	private static int CompareByArchiveDepth(DescriptionFilesCache a, DescriptionFilesCache b)
	{
		// Ascending order of minimum archive depth; equal depths give zero, and List.Sort does not
		// keep their original order.
		return a.GetDescription().X.CompareTo(b.GetDescription().X);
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
		DescriptionFilesCache a, DescriptionFilesCache b)
	{
		// The three times are copied out under each cache's own lock, so only one lock is held at
		// a time.
		DateTime bStartNoGapTimeUtc;
		DateTime bEndNoGapTimeUtc;
		DateTime removeTimeUtc;

		lock (b.GetSyncRoot())
		{
			// An empty cache has no time range and never forces removal.
			if (b.TotalCount == 0)
			{
				return false;
			}

			bStartNoGapTimeUtc = b.GetFirstEntry().Record.GetVersion().Created.Time;
			bEndNoGapTimeUtc = b.GetFirstEntry().Record.GetVersion().Volume.Time;
		}

		lock (a.GetSyncRoot())
		{
			if (a.TotalCount == 0)
			{
				return false;
			}

			removeTimeUtc = a.GetFirstEntry().Record.GetVersion().Volume.Time;
		}

		// True when the removal time of a is not before the start or the end of b. Example: b
		// covers 10:00 to 12:00 and a ends at 11:00; 10:00 <= 11:00, so the result is true.
		return bStartNoGapTimeUtc <= removeTimeUtc || bEndNoGapTimeUtc <= removeTimeUtc;
	}
}
