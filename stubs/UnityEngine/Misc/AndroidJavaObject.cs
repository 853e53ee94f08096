// Stand-in for UnityEngine.AndroidJavaObject / AndroidJavaClass: the bridge to Android's Java VM. There is no Java VM headless,
// so every call and field read answers the default value (0, null).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
