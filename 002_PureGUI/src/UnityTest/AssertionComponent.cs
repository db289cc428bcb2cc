// Stands in for Unity Test Tools' AssertionComponent (beside Assertions, which it calls): checks its action once it is due and reports a failure.
using UnityEngine;

namespace UnityTest
{
	public class AssertionComponent : MonoBehaviour
	{
		public ActionBase Action;
		public float checkAfterTime;
		public int checksPerformed;
		public bool hasFailed;

		private float dueTime = -1f;

		private void Start()
		{
			dueTime = Time.time + checkAfterTime;
		}

		private void Update()
		{
			if (dueTime >= 0f && Time.time >= dueTime)
			{
				dueTime = -1f;
				Assertions.CheckAssertions(this);
			}
		}
	}
}
