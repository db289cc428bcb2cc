// Stands in for the Unity engine's Java bridge (a device plug-in): there is no Java side on this host, so calls do nothing
// and answer the default; an object asked for is another such stand-in. The calls handed on: the device's support plug-in's
// (DeviceSupport).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_Class;

        public AndroidJavaObject(string className, params object[] args) { m_Class = className; }

        public void Call(string methodName, params object[] args) { if (m_Class == DeviceSupport.JavaClass) DeviceSupport.Call(methodName, args); }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }

        public void CallStatic(string methodName, params object[] args) { }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            // The device's free disk space in megabytes, as the game's support plug-in tells it.
            if (methodName == "getFreeDiskSpace") return (T)(object)(int)Math.Min(int.MaxValue, new System.IO.DriveInfo(Application.persistentDataPath).AvailableFreeSpace >> 20);
            return Answer<T>();
        }

        public T GetStatic<T>(string fieldName) { return Answer<T>(); }

        public void SetStatic<T>(string fieldName, T val) { }

        public void Dispose() { }

        T Answer<T>()
        {
            return typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(m_Class) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
