/*
 * Checks assertion components and logs each failure as an AssertionException. Every overload
 * gathers components and passes them to the array version. That version does nothing outside debug
 * builds. For each component it increments a check counter, runs the action's comparison and, if
 * the comparison returns false, sets hasFailed and builds a message describing the comparison.
 */
using UnityEngine;

namespace UnityTest
{
	/// <summary>
	/// Allows the game to check assertions
	/// </summary>
	public static class Assertions
	{
		public static void CheckAssertions()
		{
			// FindObjectsOfType returns only components on active objects.
			var assertions = Object.FindObjectsOfType(typeof (AssertionComponent)) as AssertionComponent[];
			CheckAssertions(assertions);
		}

		public static void CheckAssertions(AssertionComponent assertion)
		{
			CheckAssertions(new[]{assertion});
		}

		public static void CheckAssertions(GameObject gameObject)
		{
			CheckAssertions(gameObject.GetComponents<AssertionComponent>());
		}

		public static void CheckAssertions(AssertionComponent[] assertions)
		{
			// Release builds skip the checks entirely, so checksPerformed does not advance there.
			if (!Debug.isDebugBuild) return;
			foreach (var assertion in assertions)
			{
				assertion.checksPerformed++;
				var result = assertion.Action.Compare();
				if (!result)
				{
					// hasFailed is only ever set to true here, never cleared, so a single failure
					// stays recorded.
					assertion.hasFailed = true;
					var text = string.Empty;
					if (assertion.Action is ComparerBase)
					{
						var comparerBase = assertion.Action as ComparerBase;
						// For an assertion named A on object B with path p comparing to null, the
						// text reads "A assertion failed.", a newline, then "(B).p CompareToNull
						// failed.".
						text = assertion.name + " assertion failed." + "\n" +
								"(" + assertion.Action.go + ")." + assertion.Action.thisPropertyPath + " " +
								comparerBase.compareToType;
						switch (comparerBase.compareToType)
						{
							case ComparerBase.CompareToType.CompareToObject:
								text += " (" + comparerBase.other + ")." + comparerBase.otherPropertyPath + " failed.";
								break;
							case ComparerBase.CompareToType.CompareToConstantValue:
								text += comparerBase.ConstValue + " failed.";
								break;
							case ComparerBase.CompareToType.CompareToNull:
								text += " failed.";
								break;
						}
					}
					else
					{
						text = assertion.name + " assertion failed." + "\n" +
								"(" + assertion.Action.go + ")." + assertion.Action.thisPropertyPath +
								" failed.";
					}

					// Passing the assertion as context ties the logged exception to that
					// component.
					Debug.LogException(new AssertionException(text), assertion);
				}
			}
		}
	}
}
