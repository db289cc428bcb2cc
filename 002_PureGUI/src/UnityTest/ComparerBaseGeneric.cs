using System;

namespace UnityTest
{
	/// <summary>
	/// Shorthand for comparers whose two operands share one type.
	/// </summary>
	[Serializable]
	public abstract class ComparerBaseGeneric<T> : ComparerBaseGeneric<T, T>
	{

	}
}
