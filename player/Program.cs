using System;
using System.IO;

namespace Player
{
    /// <summary>
    /// The start: Player [--data DIR] [--gdpr] [SCRIPT]. Commands come one a line from SCRIPT or
    /// standard input (see README).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var data = Path.Combine(AppContext.BaseDirectory, "data");
            var gdpr = false;
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--gdpr") gdpr = true;
                else script = args[i];
            }

            var runner = new Runner(data, gdpr, Console.WriteLine);
            var input = script != null ? new StreamReader(script) : Console.In;
            var echo = script != null || Console.IsInputRedirected;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (echo) Console.WriteLine("> " + line);
                if (!runner.Execute(line)) break;
            }
            return 0;
        }
    }
}
