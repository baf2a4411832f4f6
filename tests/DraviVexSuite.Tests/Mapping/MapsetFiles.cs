using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using JaldeMex.CCTV;
using JaldeMex.CCTV.MapControls;
using JaldeMex.CCTV.Server;

namespace DraviVexSuite.Tests.Mapping
{
    /// <summary>
    /// Map pages, zipped mapsets and the mapping assembly's internal classes, reached by name as
    /// the suite's other tests reach internals.
    /// </summary>
    internal static class MapsetFiles
    {
        public static readonly Assembly Mapping = typeof(RCMapsetParser).Assembly;

        /// <summary>The classid prefix the parser matches: the file name of the map controls DLL.</summary>
        public static readonly string ControlDll = Path.GetFileName(typeof(RCMapApplet).Assembly.Location);

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rcmaps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// An XHTML page as a map editor saves it: a DOCTYPE naming the W3C DTD, named entities,
        /// map control objects carrying an ObjectID, and the given extra body markup.
        /// </summary>
        public static string Page(string title, string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\n" +
                "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>" + title + "&nbsp;&copy;</title></head>\n" +
                "<body><p>Plan&nbsp;&eacute;&mdash;</p>\n" + body + "\n</body></html>\n";
        }

        public static string MapObject(string id, Type control, string objectID)
        {
            return "<object id=\"" + id + "\" classid=\"" + ControlDll + "#" + control.FullName + "\">" +
                "<param name=\"ObjectID\" value=\"" + objectID + "\" /></object>";
        }

        public static byte[] Zip(params string[] namesAndTexts)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipOutputStream zip = new ZipOutputStream(ms))
                {
                    for (int i = 0; i < namesAndTexts.Length; i += 2)
                    {
                        zip.PutNextEntry(new ZipEntry(namesAndTexts[i]));
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
                        zip.Write(data, 0, data.Length);
                        zip.CloseEntry();
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The map objects of the pages, collected as RCMapService.ParseMapset collects them.
        /// </summary>
        public static Dictionary<string, RCMapObject> ParsePages(string folder, params string[] pages)
        {
            Dictionary<string, RCMapObject> table = (Dictionary<string, RCMapObject>)Activator.CreateInstance(
                Mapping.GetType("JaldeMex.CCTV.MapObjectTable", true), true);
            foreach (string page in pages)
            {
                CallStatic("GetPageTriggers", page, folder, table);
                CallStatic("GetPageObjects", page, folder, table);
            }
            return table;
        }

        private static void CallStatic(string name, params object[] args)
        {
            MethodInfo m = typeof(RCMapsetParser).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            Call(() => m.Invoke(null, args));
        }

        public static object New(string typeName, params object[] args)
        {
            return Call(() => Activator.CreateInstance(Mapping.GetType(typeName, true), args));
        }

        public static object Invoke(object target, string name, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(mi => mi.Name == name && mi.GetParameters().Length == args.Length);
            return Call(() => m.Invoke(target, args));
        }

        /// <summary>Unwraps the exception thrown by the code reached through reflection.</summary>
        private static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>The XML store saves on the thread pool: wait until the file shows the change.</summary>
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
