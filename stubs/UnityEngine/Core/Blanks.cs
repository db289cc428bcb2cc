// Stands in for the Unity engine's missing art: blank placeholders for prefabs and assets that Resources/ does not hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Blanks
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 3, MaxParts = 300;   // nested views stop there, so a blank stays small
        [ThreadStatic] static int s_Depth, s_Parts;

        // A blank prefab: an asset GameObject, not in the scene, named after the last part of its path.
        internal static GameObject CreatePrefab(string path)
        {
            GameObject go = new GameObject(NameOf(path), true);
            go.m_IsBlank = true;
            RectTransform.ReplaceTransform(go);
            return go;
        }

        // A blank for an asset of the type: a prefab for GameObject (or no type), the component of a blank prefab, or any other asset.
        internal static Object For(Type type, string path)
        {
            if (type == typeof(Object) || type == typeof(GameObject)) return CreatePrefab(path);
            if (typeof(Component).IsAssignableFrom(type)) return CreatePrefab(path).GetComponent(type);
            return CreateAsset(type, path);
        }

        // A blank asset of any other type, made without knowing the type: its constructor, or none.
        static Object CreateAsset(Type type, string path)
        {
            Object o = (Object)Cloner.NewInstance(type);
            o.name = NameOf(path);
            if (o is ScriptableObject) FillFields(o);
            return o;
        }

        static string NameOf(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        // Asking a blank object for a component it lacks adds one, if the type can be added; asked for a base type, a blank
        // named after a subtype (a form's prefab is named after its class) gets that subtype. A game's script that a parent
        // holds is not added: it stands on that parent (a list row's widget, asked for from the row's button). A collider is
        // a unit box, as the art's shape would be, so that a touch through the camera's ray reaches the object.
        internal static Component AddMissing(GameObject go, Type type)
        {
            for (Transform t = go.transform.m_Parent; t != null && type.Assembly != typeof(Object).Assembly; t = t.m_Parent)
                if (t.gameObject.GetComponentRaw(type) != null) return null;
            return Add(go, type);
        }

        static Component Add(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type)) return null;
            Type named = SubtypeNamed(type, go.name.Replace("(Clone)", ""));
            if (named != null) type = named;
            if (type == typeof(Collider)) type = typeof(BoxCollider);
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters) return null;
            Component added = go.AddComponent(type);
            if (added is Renderer renderer && renderer.sharedMaterial == null) renderer.sharedMaterial = (Material)CreateAsset(typeof(Material), go.name);
            return added;
        }

        static Type SubtypeNamed(Type baseType, string name)
        {
            if (baseType.Name == name) return null;
            foreach (Type t in baseType.Assembly.GetTypes())
                if (t.Name == name && baseType.IsAssignableFrom(t) && !t.IsAbstract) return t;
            return null;
        }

        // A list's item widget: the game's subtype that a handler of the form's own takes (what the item's SendMessage hands it).
        static Type SubtypeTaken(Type baseType, Transform form)
        {
            foreach (Component c in form.GetComponents<MonoBehaviour>())
                foreach (MethodInfo m in c.GetType().GetMethods(Flags))
                    foreach (ParameterInfo p in m.GetParameters())
                        if (!p.ParameterType.IsAbstract && p.ParameterType != baseType && p.ParameterType.Assembly == c.GetType().Assembly && baseType.IsAssignableFrom(p.ParameterType)) return p.ParameterType;
            return null;
        }

        // For a field of an abstract type, the subtype that the art would hold: the one whose name, past "UI", starts as the
        // list's own name does further than the form's (ChatScrollList: UIChatMessageWidget); else the form's item widget by
        // name (UIFormInbox: UIInboxItemWidget) or one whose name holds the list's, past its kind (WarEventsScroll:
        // UISquadWarEventsItemWidget, not the member widget that its form keeps); else one that the form's fields name
        // (UITypedItemWidget, by its WidgetUsingType: the squad's members beside its chat); else the one that a handler of
        // the form's takes; else one named after the list's own part (the shop's deck: UIShopDeckItemWidget; the tech
        // lab's StatueScroll: UIStatueWidget), else the one
        // whose name shares the longest start with the form's (UIFormDebugPanel: UIDebugItemWidget), past "UI"; of those
        // alike, the plainest (shortest). A list named after the data that the form keeps for it (the result's
        // DeployedUnitsList, its LostUnits of DeployedUnits) takes the widget named after that field (UILostUnitWidget).
        static Type SubtypeLike(Type baseType, Component owner)
        {
            foreach (Component form in owner.transform.root.GetComponents<Component>())
                foreach (FieldInfo f in form.GetType().GetFields(Flags))
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericArguments()[0].Name + "List" == owner.name && Like(baseType, "", 999, f.Name) is Type kept) return kept;
            string formName = owner.transform.root.name.Replace("(Clone)", "").Replace("Form", "");
            Type byList = Like(baseType, "UI" + owner.name, 5, "");
            if (byList != null && Like(baseType, formName, Shared(byList.Name, "UI" + owner.name) - 1, "") != byList) return byList;
            string listed = owner.name.Replace("Scroll", "").Replace("List", "");
            foreach (Type t in baseType.Assembly.GetTypes())
                if ((t.Name == formName + "ItemWidget" || listed.Length > 2 && t.Name.Contains(listed)) && baseType.IsAssignableFrom(t)) return t;
            foreach (Component form in owner.transform.root.GetComponents<Component>())
                foreach (FieldInfo f in form.GetType().GetFields(Flags))
                {
                    Type named = f.FieldType.IsNested ? f.FieldType.DeclaringType : f.FieldType;
                    if (baseType.IsAssignableFrom(named) && !named.IsAbstract) return named;
                }
            return SubtypeTaken(baseType, owner.transform.root) ?? Like(baseType, formName, 2, owner.name);
        }

        static Type Like(Type baseType, string name, int bestScore, string partName)
        {
            Type best = null;
            foreach (Type t in baseType.Assembly.GetTypes())
            {
                if (t.IsAbstract || !baseType.IsAssignableFrom(t)) continue;
                int length = Shared(t.Name, name);
                string core = t.Name.Substring(Math.Min(2, t.Name.Length)).Replace("Widget", "").Replace("Item", "");
                bool named = partName.Length > 0 && (t.Name.IndexOf(partName, StringComparison.OrdinalIgnoreCase) >= 0 || core.Length > 2 && partName.IndexOf(core, StringComparison.OrdinalIgnoreCase) >= 0);
                int score = (named ? 1000 : 0) + length;
                if (score > bestScore || score == bestScore && best != null && t.Name.Length < best.Name.Length) { best = t; bestScore = score; }
                if (best == null && typeof(UI.LayoutGroup).IsAssignableFrom(baseType)) best = t;   // a layout: any kind of it
            }
            return best;
        }

        static int Shared(string a, string b)
        {
            int length = 0;
            while (length < a.Length && length < b.Length && a[length] == b[length]) length++;
            return length;
        }

        // A blank child in the path's place (Transform.Find on a blank object).
        internal static Transform AddChild(Transform parent, string name)
        {
            GameObject child = new GameObject(name, parent.gameObject.m_IsAsset);
            child.m_IsBlank = true;
            if (parent is RectTransform) RectTransform.ReplaceTransform(child);
            child.transform.m_Parent = parent;
            parent.m_Children.Add(child.transform);
            return child.transform;
        }

        // Fills the serialized fields of a component added to a blank object, or of a blank ScriptableObject: its
        // Component/GameObject fields with blank children, its assets (materials, textures, text...) with blank ones,
        // curves with flat ones, lists of GameObjects and of images and arrays of maskable graphics (stars) with five blank children, arrays of records ([Serializable] classes) and
        // lists of the game's widgets with three (a UI part's pool that its code starts empty with seven), and arrays of names with the field's name, the missing art's one variant;
        // other arrays, lists, strings and records are made as Unity's serializer makes them, never null.
        internal static void FillFields(Object c)
        {
            if (s_Depth == 0) s_Parts = 0;
            if (s_Depth >= MaxDepth) return;
            s_Depth++;
            try { Fill(c, c as Component); }
            finally { s_Depth--; }
            // a list's blank scroll rect scrolls the list's layout, its content in the art
            if (c is Component list && !(c is UI.ScrollRect) && Part<UI.ScrollRect>(list) is UI.ScrollRect scroll && scroll.content == null)
                scroll.content = Part<Component>(list, "Layout")?.transform as RectTransform;
            // a layout of the game's own (a row's menu) lays out the like parts of its art, its children: five blanks
            if (c is UI.HorizontalOrVerticalLayoutGroup layout && layout.GetType().Assembly != typeof(Object).Assembly && layout.transform.childCount == 0)
                for (int i = 0; i < 5; i++) AddChild(layout.transform, layout.name + i);
            Cloner.AfterDeserialize(c);
        }

        // The owner's part of the kind held in a field whose type is named so (a list's scroll rect, its layout).
        static T Part<T>(Component owner, string named = "") where T : class
        {
            foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(owner) is T part && f.FieldType.Name.EndsWith(named)) return part;
            return null;
        }

        // A component added at run time: Unity's serializer leaves none of its serialized arrays null.
        internal static void EmptyArrays(Component c)
        {
            for (Type t = c.GetType(); t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                    if (f.FieldType.IsArray && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && f.GetValue(c) == null)
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
        }

        static void Fill(object target, Component owner)
        {
            for (Type t = target.GetType(); t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    Type ft = f.FieldType;
                    object current = f.GetValue(target);
                    object blank = null;
                    if (ft.IsArray)
                    {
                        Type et = ft.GetElementType();
                        if (current == null) blank = Array.CreateInstance(et, IsRecord(et) && s_Depth < MaxDepth ? 1 : 0);
                        if (current == null && et == typeof(string)) blank = new[] { f.Name };   // names of art: the missing art's one
                        if (current == null && et == typeof(UI.MaskableGraphic) && owner != null)   // graphics shown in turn (a result's stars, as many as a battle's)
                        {
                            Array row = Array.CreateInstance(et, 5);
                            for (int i = 0; i < 5; i++) row.SetValue(MakePart(owner.transform, f.Name + i, typeof(UI.Image)), i);
                            blank = row;
                        }
                        if (current == null && owner != null && IsPart(et) && et.Assembly != typeof(Object).Assembly && s_Parts + 3 <= MaxParts)   // a row of the game's own widgets (the war result's loot counters): three, as a list's
                        {
                            Array row = Array.CreateInstance(et, 3);
                            for (int i = 0; i < 3; i++, s_Parts++) row.SetValue(MakePart(owner.transform, f.Name + i, et), i);
                            blank = row;
                        }
                        if (blank is Array one && one.Length == 1 && et != typeof(string)) one.SetValue(BlankRecord(et, owner), 0);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        Type et = ft.GetGenericArguments()[0];   // a list of the game's own widgets (a form's slots, as the layouts' three)
                        if (current == null) blank = Activator.CreateInstance(ft);
                        // a UI part's pool of UI widgets that its code starts empty holds the art's too (the info form's figures' widgets): seven, the most lines an info setup lists (InfoUpgradeSetup's Raven fields)
                        else if (current is IList { Count: 0 } && owner is EventSystems.UIBehaviour && typeof(EventSystems.UIBehaviour).IsAssignableFrom(et)) blank = current;
                        // a row of like parts in the art (a bubble's stars, as many as a battle's, and flags; a war attack's and a unit's star images): five blanks
                        if ((blank is List<GameObject> || blank is List<UI.Image>) && blank is IList row && owner != null) for (int i = 0; i < 5; i++) row.Add(MakePart(owner.transform, f.Name + i, et));
                        if (blank is IList slots && owner != null && IsPart(et) && et.Assembly != typeof(Object).Assembly) for (int i = 0; i < (current == null ? 3 : 7) && s_Parts++ < MaxParts; i++) slots.Add(MakePart(owner.transform, f.Name + i, et));
                    }
                    else if (ft == typeof(TextAsset))
                    {
                        if (current == null) blank = new TextAsset(new byte[0]) { name = f.Name };
                    }
                    else if (typeof(Object).IsAssignableFrom(ft) && !IsPart(ft) && ft != typeof(Object) && !ft.IsAbstract)
                    {
                        if (current == null) blank = CreateAsset(ft, f.Name);
                    }
                    else if (ft == typeof(AnimationCurve))
                    {
                        if (current == null) blank = new AnimationCurve(new Keyframe(0f, 0f));
                    }
                    else if (ft == typeof(string))
                    {
                        if (current == null) blank = "";
                    }
                    else if (IsRecord(ft))
                    {
                        if (current == null && (s_Depth < MaxDepth || ft.Assembly == typeof(Object).Assembly)) blank = BlankRecord(ft, owner);
                    }
                    else if (owner != null && IsPart(ft) && (current == null || (current is Object o && o == null)) && s_Parts++ < MaxParts)
                    {
                        blank = MakePart(owner.transform, f.Name, ft);
                    }
                    else if (owner != null && ft.IsAbstract && typeof(Component).IsAssignableFrom(ft) && current == null && SubtypeLike(ft, owner) is Type like && s_Parts++ < MaxParts)
                    {
                        // a list's item widget: a prefab of the form's own kind, not in the scene, filled as a form's parts; a
                        // layout is a part of the form
                        int depth = s_Depth;
                        s_Depth = 1;
                        try { blank = typeof(UI.LayoutGroup).IsAssignableFrom(ft) ? MakePart(owner.transform, f.Name, like) : CreatePrefab(f.Name).GetComponent(like); }
                        finally { s_Depth = depth; }
                    }
                    if (blank != null) f.SetValue(target, blank);
                }
            }
        }

        static bool IsRecord(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        // A record's blank: its fields filled as its owner's are, its parts as the owner's blank children.
        static object BlankRecord(Type t, Component owner)
        {
            object record = Cloner.NewInstance(t);
            s_Depth++;
            try { Fill(record, owner); }
            finally { s_Depth--; }
            return record;
        }

        static bool IsPart(Type t)
        {
            return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
        }

        static object MakePart(Transform parent, string name, Type type)
        {
            Transform child = AddChild(parent, name);
            if (type == typeof(GameObject)) return child.gameObject;
            return child.gameObject.GetComponentRaw(type) ?? Add(child.gameObject, type);
        }
    }
}
