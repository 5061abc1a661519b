// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaObject/Class/Proxy/Runnable):
// there is no Java here, so objects are inert and print each call ("[Android] ..."). runOnUiThread
// runs the runnable at once; calls that return a Java object return an inert object for it, any
// other return type gives its default.
using System;
using System.Linq;
using UnityStubs;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaProxy
    {
        internal readonly string interfaceName;

        /// <summary>
        /// Only the interface name is kept, for printing; nothing ever calls into the proxy here,
        /// whereas in Unity the Java side invokes its methods.
        /// </summary>
        public AndroidJavaProxy(string javaInterface) { interfaceName = javaInterface; }
    }

    public class AndroidJavaObject
    {
        internal readonly string label;

        internal AndroidJavaObject(string label, bool quiet) { this.label = label; }

        /// <summary>
        /// Any class name is accepted here; Unity throws an AndroidJavaException when the Java
        /// class cannot be found.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            label = className;
            Print($"new {className}({Args(args)})");
        }

        internal static void Print(string text) => SdkLog.Print("Android", text);

        internal static string Args(object[] args) => string.Join(", ", (args ?? new object[0]).Select(Describe));

        static string Describe(object a)
        {
            switch (a)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case AndroidJavaObject o: return o.label;
                case AndroidJavaProxy p: return "proxy " + p.interfaceName;
                case AndroidJavaRunnable _: return "runnable";
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return a.ToString();
            }
        }

        internal static T Result<T>(string label)
        {
            // An object-typed result is never null here, whereas Unity gives null when the Java
            // method returns null.
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(label, true);
            if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(label, true);
            return default;
        }

        public void Call(string methodName, params object[] args)
        {
            Print($"{label}.{methodName}({Args(args)})");
            if (methodName == "runOnUiThread" && args != null && args.Length > 0 && args[0] is AndroidJavaRunnable run) run();
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Print($"{label}.{methodName}({Args(args)})");
            return Result<T>($"{label}.{methodName}()");
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Print($"{label}.{methodName}({Args(args)})");
            return Result<T>($"{label}.{methodName}()");
        }

        public T GetStatic<T>(string fieldName)
        {
            Print($"{label}.{fieldName}");
            return Result<T>($"{label}.{fieldName}");
        }

        public void Set<T>(string fieldName, T value) => Print($"{label}.{fieldName} = {Args(new object[] { value })}");
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        internal AndroidJavaClass(string label, bool quiet) : base(label, quiet) { }

        public AndroidJavaClass(string className) : base(className, true)
        {
            Print("class " + className);
        }
    }
}
