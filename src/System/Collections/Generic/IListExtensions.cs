/*
 * Extends IList with a search for the float nearest a target and an in-place random shuffle that
 * draws from one static generator.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
	public static class IListExtensions
	{
		public static float ClosestFloat(this IList<float> list, float floatValue)
		{
			if (list.Count == 0) 
				throw new Exception("List has no items.");
			
			float closest = list[0];
			float differenceFromClosest = Math.Abs(floatValue - closest);
			
			for (int v = 1; v < list.Count; v++)
			{
				float floatFromList = list[v];
				float curDifferenceFromClosest = Math.Abs(floatValue - floatFromList);
				// Strict less-than keeps the earliest item on ties: target 5 in [4, 6] returns 4.
				if (curDifferenceFromClosest < differenceFromClosest)
				{
					closest = floatFromList;
					differenceFromClosest = curDifferenceFromClosest;
				}
			}
			
			return closest;
		}
		
		
		private static System.Random rng = new System.Random();

		public static void Shuffle<T>(this IList<T> list)
		{
			int n = list.Count;
			while (n > 1) {
				n--;
				// Fisher–Yates step: slot n swaps with a random index from 0 to n inclusive.
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}
	}
}
