/*
 * Compares any two values through Equals, or its negation, as chosen by compareType.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
namespace UnityTest
{
	public class GeneralComparer : ComparerBase
	{
		public enum CompareType
		{
			AEqualsB,
			ANotEqualsB
		}

		public CompareType compareType;
		protected override bool Compare(object a, object b)
		{
			if (compareType == CompareType.AEqualsB)
			{
				// Equals is called on a, so a null a throws; boxed value types compare by value.
				return a.Equals(b);
			}
			else if (compareType == CompareType.ANotEqualsB)
			{
				return !a.Equals(b);
			}
			else
			{
				throw new Exception();
			}
		}
	}
}
