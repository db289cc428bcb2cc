// Stands in for the Unity engine: Object.Instantiate, copying a hierarchy and its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace = false)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                Object copy = NewInstance(original.GetType()) as Object;
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(srcRoot, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (!(pair.Key is Component c) || c is Transform) continue;
                if (c is ISerializationCallbackReceiver r)
                {
                    try { r.OnBeforeSerialize(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                CopyFields(c, (Component)pair.Value, map, 0);
                AfterDeserialize(pair.Value);
            }
            root.name = srcRoot.name + "(Clone)";
            Transform t = root.transform;
            Vector3 worldPos = srcRoot.transform.position;
            Quaternion worldRot = srcRoot.transform.rotation;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (worldSpace)
            {
                t.position = worldPos;
                t.rotation = worldRot;
            }
            if (root.activeInHierarchy) root.ActivationChanged(true);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name, false);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.m_IsBlank = src.m_IsBlank;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.hideFlags = src.hideFlags;
            Transform st = src.transform;
            Transform dt = st is RectTransform ? RectTransform.ReplaceTransform(dst) : dst.transform;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform) CopyFields(st, dt, map, 0);
            map[src] = dst;
            map[st] = dt;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)NewInstance(c.GetType());
                copy.m_GameObject = dst;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                dst.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = dt;
                dt.m_Children.Add(cc.transform);
            }
            return dst;
        }

        // Unity's call after it has read a script's serialized fields.
        internal static void AfterDeserialize(object o)
        {
            if (!(o is ISerializationCallbackReceiver r)) return;
            try { r.OnAfterDeserialize(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static object NewInstance(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (Exception) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        // Unity serializes public and [SerializeField] fields of scripts; the engine's own types keep all their fields.
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.DeclaringType.Assembly == s_Engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!IsSerialized(f)) continue;
                    object value = CloneValue(f.GetValue(src), map, depth, out bool keep);
                    if (keep) f.SetValue(dst, value);
                }
            }
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth, out bool keep)
        {
            keep = true;
            // A null record field stays null in this stub, but Unity's serializer fills each
            // [Serializable] class field with a new instance, so a clone never holds null there.
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            // Nesting deeper than seven levels below the component drops the value in this stub, a
            // lower limit than the ten levels that Unity's serializer reaches.
            if (depth > 7 || value is Delegate) { keep = false; return null; }
            Type type = value.GetType();
            if (value is Array array && type.GetArrayRank() == 1)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1, out _), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CloneValue(item, map, depth + 1, out _));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType && !(type.Namespace ?? "").StartsWith("System"))
            {
                // The copy takes the value's runtime type in this stub, while Unity serializes a
                // plain field by its declared type and drops the fields of a subclass.
                object copy = NewInstance(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            keep = false;
            return null;
        }
    }
}
