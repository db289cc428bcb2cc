// Stands in for the Unity engine: calls a behaviour's message methods by name, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The method named so with that many parameters (or with none when one is offered), in the type or its bases.
        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (n == args) { found = m; break; }
                        if (n == 0 && found == null) found = m;
                    }
                }
                s_Cache[key] = found;
                return found;
            }
        }

        // Calls the message if the behaviour has it; an exception is logged and the caller goes on. A Start that is a coroutine is started.
        internal static bool Call(Object target, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = Find(target.GetType(), name, withArg ? 1 : 0);
            if (m == null) return false;
            Invoke(target, m, name, arg);
            return true;
        }

        static void Invoke(Object target, MethodInfo m, string name, object arg)
        {
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
                    EngineHost.StartCoroutine(mb, routine, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        // SendMessage: every active, enabled-or-not behaviour of the object that has the method gets it.
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && Find(mb.GetType(), name, 1) != null)
                {
                    received = true;
                    Invoke(mb, Find(mb.GetType(), name, 1), name, value);
                }
            }
            return received;
        }
    }
}
