/*
 * Lets an action be written against a typed value by casting the untyped value to T. The action
 * reports T as its only accepted and parameter type.
 */
using System;

namespace UnityTest
{
	public abstract class ActionBaseGeneric<T> : ActionBase
	{
		protected abstract bool Compare(T objVal);
		protected override bool Compare(object objVal)
		{
			// A value that is not a T makes the cast throw an InvalidCastException; a null value
			// throws when T is a value type.
			return Compare((T)objVal);
		}
		public override Type[] GetAccepatbleTypesForA()
		{
			return new Type[] { typeof(T) };
		}

		public override Type GetParameterType()
		{
			return typeof(T);
		}
	}
}
