// Stands in for Unity Test Tools' ComparerBase: compares the value at go's path with another object's value, a constant or null.
using System;
using UnityEngine;

namespace UnityTest
{
    public abstract class ComparerBase : ActionBase
    {
        public enum CompareToType
        {
            CompareToObject,
            CompareToConstantValue,
            CompareToNull
        }

        public CompareToType compareToType = CompareToType.CompareToObject;
        public GameObject other;
        public string otherPropertyPath = "";

        public virtual object ConstValue { get; set; }

        protected abstract bool Compare(object a, object b);

        protected override bool Compare(object objValue)
        {
            object otherValue = null;
            if (compareToType == CompareToType.CompareToConstantValue)
                otherValue = ConstValue;
            else if (compareToType == CompareToType.CompareToObject && other != null)
                otherValue = GetValue(other, otherPropertyPath);
            return Compare(objValue, otherValue);
        }

        public virtual Type GetSecondParameterType()
        {
            return typeof(object);
        }
    }
}
