/*
 * Routes exceptions that reach the top of the application domain or the Windows Forms message loop
 * to Log. Log appends each one, with a timestamp, to the file given to Initialize.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Velravan.Utilities {
    /// <summary>
    /// Writes the errors that nothing catches to a log file.
    /// </summary>
    public static class ErrorHandling {
        private static string logFile;

        public static void Initialize(string file) {
            logFile = file;
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e) { Log(e.ExceptionObject as Exception); };
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { Log(e.Exception); };
        }

        public static void Log(Exception e) {
            // The lock keeps lines from concurrent threads from mixing in the file.
            lock (typeof(ErrorHandling)) {
                File.AppendAllText(logFile, DateTime.Now + " " + e + Environment.NewLine);
            }
        }
    }
}
