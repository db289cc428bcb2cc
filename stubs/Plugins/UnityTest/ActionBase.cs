// Stands in for Unity Test Tools' ActionBase: reads the member at thisPropertyPath of go and checks its value.
using System;
using System.Reflection;
using UnityEngine;

namespace UnityTest
{
    public abstract class ActionBase
    {
        public GameObject go;
        public string thisPropertyPath = "";

        public bool Compare()
        {
            return Compare(GetValue(go, thisPropertyPath));
        }

        protected abstract bool Compare(object objVal);

        public virtual Type[] GetAccepatbleTypesForA()
        {
            return null;
        }

        public virtual Type GetParameterType()
        {
            return typeof(object);
        }

        /// <summary>
        /// Walks a path such as "Transform.position.x": a part names a component of a game object,
        /// else a public field or property of the value reached so far.
        /// </summary>
        protected static object GetValue(GameObject target, string path)
        {
            object value = target;
            if (string.IsNullOrEmpty(path))
                return value;
            foreach (string name in path.Split('.'))
            {
                GameObject gameObject = value as GameObject;
                Component component = gameObject != null ? Array.Find(gameObject.GetComponents<Component>(), c => c.GetType().Name == name) : null;
                if (component != null)
                {
                    value = component;
                    continue;
                }
                Type type = value.GetType();
                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                value = field != null ? field.GetValue(value) : type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance).GetValue(value, null);
            }
            return value;
        }
    }
}
