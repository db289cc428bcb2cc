/*
 * Extension methods that report the argument types an assertion's action expects.
 */
using System;

namespace UnityTest
{
	public static class AssertionComponentExt
	{
		public static Type GetFirstArgumentType(this AssertionComponent assertion)
		{
			return assertion.Action.GetParameterType();
		}

		public static Type GetSecondArgumentType(this AssertionComponent assertion)
		{
			// Stays null for any action that is not a ComparerBase, since only comparers have a
			// second operand.
			Type type = null;

			if (assertion.Action is ComparerBase) 
			{
				type = (assertion.Action as ComparerBase).GetSecondParameterType();

			}
			return type;
		}
	}
}
