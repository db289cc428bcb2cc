/*
 * A test pack whose initialization sets the app speed to 1 and marks itself ready.
 */
using System.Collections;

public class AITestsPack : TestsPackBase
{
	public AITestsPack(Tester tester)
		: base(tester)
	{

	}

	public override IEnumerator InitTestsRoutine()
	{
		MonoSingleton<App>.get.Speed = 1;
		Initialized = true;
		yield return null;
	}
}
