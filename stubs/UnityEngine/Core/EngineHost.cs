// Stands in for the Unity engine: the host's entry to the stand-in (set up, then run one frame at a time) and the scene's bookkeeping.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_Destroys = new List<(Object, float)>();
        internal static int? s_PendingLevel;   // a scene load asked for this frame

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
        }

        // persistentDataPath: where PlayerPrefs and the game's files go; resourcesPath: the project's Resources/ folder.
        public static void Setup(string persistentDataPath, string resourcesPath)
        {
            Application.persistentDataPath = persistentDataPath;
            Application.temporaryCachePath = System.IO.Path.Combine(persistentDataPath, "Temp");
            Resources.s_Root = resourcesPath;
            quitting = false;
            System.IO.Directory.CreateDirectory(persistentDataPath);
        }

        // A device's key pressed: down for the next frame.
        public static void PressKey(KeyCode key)
        {
            Input.s_Pressed.Add(key);
        }

        // A finger on the screen (one finger, id 0): down, moved, lifted. Each phase holds for the next frame; then the finger
        // rests (Stationary) or, once lifted, is gone.
        public static void TouchDown(Vector2 point) { SetTouch(point, TouchPhase.Began); }

        public static void TouchMove(Vector2 point) { SetTouch(point, TouchPhase.Moved); }

        public static void TouchUp() { if (Input.s_Touches.Count > 0) SetTouch(Input.s_Touches[0].position, TouchPhase.Ended); }

        static void SetTouch(Vector2 point, TouchPhase phase)
        {
            Input.s_Touches.Clear();
            Input.s_Touches.Add(new Touch { fingerId = 0, position = point, phase = phase });
        }

        // The device's pause and resume: OnApplicationPause(bool) to every behaviour of an active object.
        public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused, true); }

        // Set once the run is to end: OnApplicationQuit has gone to every behaviour (from the host or Application.Quit).
        public static bool quitting { get; private set; }

        public static void Quit()
        {
            if (quitting) return;
            quitting = true;
            SendToAll("OnApplicationQuit", null, false);
        }

        static void SendToAll(string message, object arg, bool withArg)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, message, arg, withArg);
        }

        // Text typed into the open on-screen keyboard, which the game reads on the next frames; no text: its Done key.
        public static void TypeText(string text)
        {
            TouchScreenKeyboard keyboard = TouchScreenKeyboard.s_Open;
            if (keyboard == null || !keyboard.active) return;
            if (text.Length > 0) keyboard.text = text;
            else keyboard.done = true;
        }

        // One frame: Start, Update, Invoke timers, coroutines, LateUpdate, end of frame, then what was destroyed goes
        // and a scene load asked for takes place.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Messages.Call(mb, "Start");
                }
            }
            // No FixedUpdate or OnGUI is ever sent here, unlike Unity, whose player loop calls
            // both.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate");
            RunCoroutines(true);
            // Pending destructions run only after the end-of-frame coroutines here. Unity finishes
            // them after the Update loop and before rendering, so its WaitForEndOfFrame code no
            // longer finds objects destroyed earlier in that frame.
            RunDestroys();
            Input.s_Pressed.Clear();
            for (int i = Input.s_Touches.Count - 1; i >= 0; i--)
            {
                if (Input.s_Touches[i].phase == TouchPhase.Ended) Input.s_Touches.RemoveAt(i);
                else Input.s_Touches[i] = new Touch { fingerId = Input.s_Touches[i].fingerId, position = Input.s_Touches[i].position, phase = TouchPhase.Stationary };
            }
            if (s_PendingLevel.HasValue)
            {
                int level = s_PendingLevel.Value;
                s_PendingLevel = null;
                // A level load here only clears the scene and then sends OnLevelWasLoaded with the
                // index. No objects of the new scene are built or woken, unlike Unity, which loads
                // the scene's contents before that message.
                ClearScene();
                LevelLoaded(level);
            }
        }

        internal static void RegisterGameObject(GameObject go) { s_Objects.Add(go); }

        internal static void RegisterBehaviour(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static List<GameObject> SceneObjects() { return new List<GameObject>(s_Objects); }

        // Active scene objects and their components that are of the type (what FindObjectsOfType finds).
        internal static List<Object> FindAll(Type type, bool includeInactive = false)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Invokes.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e) || e.time > Time.time) continue;
                if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                s_Invokes.Remove(e);
                if (!Messages.Call(e.owner, e.method)) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == (object)owner && (which == null || which(c)))
                {
                    c.m_Done = true;
                    s_Coroutines.Remove(c);
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed) { Finish(c); continue; }
                if ((c.m_Wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.m_WaitFrame >= Time.frameCount && !endOfFrame) continue;
                if (c.m_Wait is YieldInstruction y && y.KeepWaiting(c.m_WaitStart)) continue;
                Step(c);
            }
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator runs nested at once.
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is YieldInstruction))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = current;
                c.m_WaitStart = Time.time;
                c.m_WaitFrame = Time.frameCount;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj.m_DestroyPending && t > 0f) return;
            if (t <= 0f) obj.m_DestroyPending = true;
            s_Destroys.Add((obj, Time.time + t));
        }

        static void RunDestroys()
        {
            foreach (var d in s_Destroys.ToArray())
            {
                if (d.time > Time.time && !d.obj.m_DestroyPending) continue;
                s_Destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                if (!go.m_IsAsset && go.activeInHierarchy) go.ActivationChanged(false);
                go.transform.DetachFromParent();
                DestroyTree(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                if (comp is MonoBehaviour mb)
                {
                    mb.Deactivate(true);
                    if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                    CancelInvoke(mb, null);
                    s_Behaviours.Remove(mb);
                }
                comp.m_GameObject?.m_Components.Remove(comp);
                comp.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                    if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                    CancelInvoke(mb, null);
                    s_Behaviours.Remove(mb);
                }
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        // The scene goes: everything not kept with DontDestroyOnLoad.
        internal static void ClearScene()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
        }

        internal static void LevelLoaded(int level)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "OnLevelWasLoaded", level, true);
        }
    }
}
