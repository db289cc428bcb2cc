/*
 * Compares two ints with the operator chosen by compareType. a is always on the left.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
namespace UnityTest
{
	public class IntComparer : ComparerBaseGeneric<int>
	{
		public enum CompareType
		{
			Equal,
			NotEqual,
			Greater,
			GreaterOrEqual,
			Less,
			LessOrEqual
		}

		public CompareType compareType;
		protected override bool Compare(int a, int b)
		{
			switch (compareType)
			{
				case CompareType.Equal:
					return a == b;
				case CompareType.NotEqual:
					return a != b;
				case CompareType.Greater:
					// Greater means a > b; for a = 3 and b = 5 it fails, while Less passes.
					return a > b;
				case CompareType.GreaterOrEqual:
					return a >= b;
				case CompareType.Less:
					return a < b;
				case CompareType.LessOrEqual:
					return a <= b;
				default:
					// An enum value outside the six members throws.
					throw new Exception();
			}
		}
	}
}
