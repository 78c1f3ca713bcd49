/*
 * Adds each item of a sequence to a collection one at a time, in enumeration order.
 */
using System.Collections.Generic;

namespace PelvoTia
{
	public static class CollectionExtensions
	{
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> newItems)
		{
			foreach (var item in newItems)
				collection.Add(item);
		}
	}
}
