/*
 * The exception type used to report failed assertions with a readable message.
 */
using System;

namespace UnityTest
{
	public class AssertionException : Exception
	{
		public AssertionException(string message)
			: base(message)
		{

		}
	}
}
