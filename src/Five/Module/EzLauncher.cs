using System;
using System.Collections.Generic;

namespace Five.Module
{
    /// <summary>Starts one SDK.</summary>
    public interface ILauncher
    {
        void Launch();
    }

    /// <summary>
    /// Starts SDK launchers synchronously, each one once per run. onProgress gets the fraction of
    /// the given list that is launched after each start, and 1 when all of it is.
    /// </summary>
    public static class EzLauncher
    {
        public static Action<float> onProgress;

        private static readonly List<ILauncher> launched = new List<ILauncher>();

        public static void Launch(ILauncher[] launchers)
        {
            int done = 0;
            foreach (ILauncher launcher in launchers)
            {
                if (launched.Contains(launcher))
                {
                    done++;
                }
            }

            foreach (ILauncher launcher in launchers)
            {
                if (launched.Contains(launcher))
                {
                    continue;
                }

                launched.Add(launcher);
                launcher.Launch();

                done++;
                if (done < launchers.Length && onProgress != null)
                {
                    onProgress((float)done / launchers.Length);
                }
            }

            if (onProgress != null)
            {
                onProgress(1f);
            }
        }
    }
}
