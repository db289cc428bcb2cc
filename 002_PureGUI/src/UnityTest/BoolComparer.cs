/*
 * Passes when both boolean operands are equal.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
namespace UnityTest
{
	public class BoolComparer : ComparerBaseGeneric<bool>
	{
		protected override bool Compare(bool a, bool b)
		{
			return a == b;
		}
	}
}
