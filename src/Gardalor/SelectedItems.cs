using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor
{
	/// <summary>
	/// A selection of items (event types, categories, initiator types) that may also be "all":
	/// CreateAll selects every item, CreateNothing none, CreateSelective the items given. Two
	/// selections are equal when they select the same items.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SelectedItems<T>
	{
		public bool All { get; private set; }

		/// <summary>
		/// The items selected; empty for "all".
		/// </summary>
		public List<T> Items { get; private set; }

		private SelectedItems(bool all, IEnumerable<T> items)
		{
			All = all;
			Items = all ? new List<T>() : items.Distinct().ToList();
		}

		public static SelectedItems<T> CreateAll()
		{
			return new SelectedItems<T>(true, Enumerable.Empty<T>());
		}

		public static SelectedItems<T> CreateNothing()
		{
			return new SelectedItems<T>(false, Enumerable.Empty<T>());
		}

		public static SelectedItems<T> CreateSelective(params T[] items)
		{
			return new SelectedItems<T>(false, items);
		}

		/// <summary>
		/// The same selection as the event searches take it (the callers hand "all categories" on as one): "all" of an
		/// enumeration is each of its values.
		/// </summary>
		public static implicit operator SelectedItemsStrict<T>(SelectedItems<T> items)
		{
			if (!items.All)
				return SelectedItemsStrict<T>.CreateStrictSelective(items.Items);
			if (!typeof(T).IsEnum)
				throw new InvalidCastException("\"All\" of " + typeof(T).Name + " is no list of items");
			return SelectedItemsStrict<T>.CreateStrictSelective(Enum.GetValues(typeof(T)).Cast<T>().ToList());
		}

		public bool Contains(T item)
		{
			return All || Items.Contains(item);
		}

		/// <summary>
		/// What either selection selects.
		/// </summary>
		public SelectedItems<T> Union(SelectedItems<T> other)
		{
			if (All || other.All)
				return CreateAll();
			return new SelectedItems<T>(false, Items.Concat(other.Items));
		}

		public override bool Equals(object obj)
		{
			var other = obj as SelectedItems<T>;
			if (other == null)
				return false;
			if (All || other.All)
				return All == other.All;
			return Items.Count == other.Items.Count && !Items.Except(other.Items).Any();
		}

		public override int GetHashCode()
		{
			return All ? -1 : Items.Aggregate(Items.Count, (hash, item) => hash ^ (item == null ? 0 : item.GetHashCode()));
		}
	}
}
