using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace Tests
{
    /// <summary>
    /// One run of the player, as started from its command line, in an assembly context of its own
    /// so that no static state is shared with other tests.
    /// </summary>
    sealed class Session : IDisposable
    {
        sealed class Isolated : AssemblyLoadContext
        {
            public Isolated() : base(isCollectible: true) { }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name != "Tests" && File.Exists(path) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly Isolated context = new Isolated();
        readonly object runner;
        readonly MethodInfo execute;
        readonly StringBuilder output = new StringBuilder();
        readonly bool ownsData;
        public readonly string Data;

        public Session(string data = null, bool gdpr = false, string remote = null)
        {
            ownsData = data == null;
            Data = data ?? Path.Combine(Path.GetTempPath(), "wl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            if (remote != null) File.WriteAllText(Path.Combine(Data, "swrve_resources.json"), remote);
            var type = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Player.dll")).GetType("Player.Runner");
            runner = Activator.CreateInstance(type, Data, gdpr, (Action<string>)(line => output.AppendLine(line)));
            execute = type.GetMethod("Execute");
        }

        /// <summary>Everything printed so far.</summary>
        public string Log => output.ToString();

        /// <summary>Runs one command line and returns what it printed.</summary>
        public string Do(string command)
        {
            int start = output.Length;
            execute.Invoke(runner, new object[] { command });
            return output.ToString(start, output.Length - start);
        }

        /// <summary>Runs the lines one after another and returns what they printed.</summary>
        public string Run(params string[] commands) => string.Concat(commands.Select(Do));

        public string Screen() => Do("screen");

        /// <summary>A static member of the running program (Type.Member[.Member...]), for what the screen can't show.</summary>
        public dynamic Get(string path)
        {
            var parts = path.Split('.');
            for (int i = parts.Length - 1; i > 0; i--)
            {
                var type = Type(string.Join(".", parts.Take(i)));
                if (type == null) continue;
                object value = null;
                foreach (var member in parts.Skip(i)) value = Member(value == null ? type : value.GetType(), value, member);
                return value;
            }
            throw new ArgumentException(path);
        }

        /// <summary>A call into the running program, e.g. a test's own paid purchase.</summary>
        public object Call(string type, string method, params object[] args)
            => Type(type).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);

        Type Type(string name) => context.Assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        static object Member(Type type, object target, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            var property = type.GetProperty(name, flags);
            return property != null ? property.GetValue(target) : type.GetField(name, flags).GetValue(target);
        }

        public void Dispose()
        {
            context.Unload();
            if (ownsData) try { Directory.Delete(Data, true); } catch (IOException) { }
            // A script that throws is logged by the engine and the game goes on, as in Unity; a test fails on it.
            Xunit.Assert.DoesNotContain("[Exception]", Log);
        }
    }
}
