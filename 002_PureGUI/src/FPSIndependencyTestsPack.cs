/*
 * A test pack that registers no tests and only marks itself initialized.
 */
using UnityEngine;
using System.Collections;

public class FPSIndependencyTestsPack : TestsPackBase
{
	public FPSIndependencyTestsPack(Tester tester)
		: base(tester)
	{
	}

	public override IEnumerator InitTestsRoutine()
	{
		Initialized = true;
		yield return null;
	}
}
