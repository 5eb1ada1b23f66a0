/*
 * Prints a file through the shell "print" verb of whatever application handles its type, then
 * tries to close that application. It waits up to 25 seconds for the process to become idle. It
 * then asks the main window to close, every half second for up to twenty rounds, and kills the
 * process if no request went through. A Win32 "file not found" error is rethrown as
 * FileNotFoundException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.IO;

namespace NorriZo.Framework.Basis.Utilities
{
    public static class PrintMethods
    {
        public static void PrintFile(string Filename)
        {
            using Process p = new Process();
            bool bKilled = true;
            FileInfo fi = null;
            try
            {
                p.StartInfo.FileName = Filename;
                fi = new FileInfo(Filename);
                p.StartInfo.WorkingDirectory = fi.DirectoryName;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.Verb = "print";

                Boolean bRunning = p.Start();
                // Start gives false where an instance already running took the file: there is no
                // process of its own to wait for.
                bKilled = bRunning;

                if (bRunning && !p.HasExited)
                {
                    p.WaitForInputIdle(25000);
                }
                // CloseMainWindow returns false while the process has no main window, so the loop
                // keeps retrying until a close message is sent or the process exits.
                for (int i = 1; bKilled && i <= 20; i++)
                {
                    Thread.Sleep(500);
                    if (!p.HasExited)
                        bKilled = !p.CloseMainWindow();
                    else
                        bKilled = false;
                }
                if (bKilled && !p.HasExited)
                {
                    p.Kill();
                }
                p.Dispose();
            }
            catch (Win32Exception w32exp)
            {
                int error = w32exp.NativeErrorCode;
                if (error == 2)
                {
                    throw new FileNotFoundException();
                }
                throw w32exp;
            }
        }
    }
}
