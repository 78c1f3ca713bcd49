/*
 * Replaces every element of an array of arrays with a new T[length].
 */
using System;

namespace PelvoTia
{
	public static class ArrayExtension
	{
		public static void InitWithArray<T>(this Array[] array, int length) where T : new()
		{
			for (int i = 0; i < array.Length; i++)
				array[i] = new T[length];
		}
	}
}
