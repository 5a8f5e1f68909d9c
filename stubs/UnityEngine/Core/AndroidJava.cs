// Stand-in for the Unity engine: the Java bridge, which exists on Android only.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) => throw new PlatformNotSupportedException("Java is available on Android only.");
        public T Call<T>(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public void Call(string methodName, params object[] args) => throw new PlatformNotSupportedException();
        public T GetStatic<T>(string fieldName) => throw new PlatformNotSupportedException();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
