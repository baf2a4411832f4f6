using System;
using System.IO;
using System.Threading;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// Temp folders for the XML stores. A store saves on the thread pool and its Close drops a
    /// save still pending, so a test waits for the file to show the change before closing.
    /// </summary>
    internal static class StoreFiles
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rcstore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void WaitSaved(string path, Func<string, bool> saved)
        {
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    if (File.Exists(path) && saved(File.ReadAllText(path)))
                        return;
                }
                catch (IOException)
                {
                    // The file is being replaced by a save.
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("Store was not saved: " + path);
        }
    }
}
