using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SharpMedia.Tools
{
    public static class SystemTools
    {
        /// <summary>
        /// True when another process runs this program. Under Mono every program is a mono
        /// process, so a process counts when its command line runs the same executable.
        /// </summary>
        public static bool ProcessAlreadyRunning()
        {
            Process current = Process.GetCurrentProcess();
            string exe = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            foreach (Process p in Process.GetProcessesByName(current.ProcessName))
            {
                if (p.Id != current.Id && Runs(p, exe)) return true;
            }
            return false;
        }

        private static bool Runs(Process p, string exe)
        {
            try
            {
                string cmdline = "/proc/" + p.Id + "/cmdline";
                if (File.Exists(cmdline))
                {
                    return File.ReadAllText(cmdline).Split('\0').Any(a => Path.GetFileName(a) == exe);
                }
                return Path.GetFileName(p.MainModule.FileName) == exe;
            }
            catch (Exception)
            {
                return false;       // it ended meanwhile, or can't be read
            }
        }
    }
}
