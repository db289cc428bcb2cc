using System;

namespace UnityTest
{
	/// <summary>
	/// Comparer of a T1 with a T2; the values read from the objects are cast to those types.
	/// </summary>
	[Serializable]
	public abstract class ComparerBaseGeneric<T1, T2> : ComparerBase
	{
		protected abstract bool Compare(T1 a, T2 b);

		protected override bool Compare(object a, object b)
		{
			return Compare((T1)a, (T2)b);
		}

		public override Type[] GetAccepatbleTypesForA()
		{
			return new Type[] { typeof(T1) };
		}

		public override Type GetParameterType()
		{
			return typeof(T1);
		}

		public override Type GetSecondParameterType()
		{
			return typeof(T2);
		}
	}

	/// <summary>
	/// Shorthand for comparers whose two operands share one type.
	/// </summary>
	[Serializable]
	public abstract class ComparerBaseGeneric<T> : ComparerBaseGeneric<T, T>
	{

	}
}
