/*
 * Passes or fails depending on whether two bounding boxes overlap, as selected by compareType.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
namespace UnityTest
{
	public class ColliderComparer : ComparerBaseGeneric<Bounds>
	{
		public enum CompareType
		{
			Intersects,
			DoesNotIntersect
		}

		public CompareType compareType;
		protected override bool Compare(Bounds a, Bounds b)
		{
			switch (compareType)
			{
				case CompareType.Intersects:
					return a.Intersects(b);
				case CompareType.DoesNotIntersect:
					return !a.Intersects(b);
				default:
					// Reached only when compareType holds a value outside the two enum members.
					throw new Exception();
			}
		}
	}
}
