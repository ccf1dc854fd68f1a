// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy):
// no Java runs here. Each call is logged and answers a default (a new object for an object); static
// calls are remembered so that the host can play an Android activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("[Android] new " + className + Arguments(args));
        }

        protected AndroidJavaObject(string className) { this.className = className; }

        public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

        public virtual T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("[Android] " + className + "." + methodName + Arguments(args));
            return Answer<T>(methodName);
        }

        public T Get<T>(string fieldName) { return Call<T>(fieldName); }

        protected static T Answer<T>(string member)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default(T);
        }

        protected static string Arguments(object[] args)
        {
            return "(" + string.Join(", ", args.Select(a => a ?? "null")) + ")";
        }

        public void Dispose() { }

        public override string ToString() { return className; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>The arguments of the last static call, by "class.method".</summary>
        public static readonly Dictionary<string, object[]> StaticCalls = new Dictionary<string, object[]>();

        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) { return Call<T>(fieldName); }

        public void CallStatic(string methodName, params object[] args) { CallStatic<object>(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            lock (StaticCalls)
                StaticCalls[className + "." + methodName] = args;
            return Call<T>(methodName, args);
        }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        /// <summary>Java calling the interface: the proxy's method of that name runs.</summary>
        public virtual object Invoke(string methodName, object[] args)
        {
            return GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, args);
        }
    }
}

namespace UnityEngine.Android
{
    /// <summary>Only so that the namespace that src/ imports exists.</summary>
    public class Permission { }
}
