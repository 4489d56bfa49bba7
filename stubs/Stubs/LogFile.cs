// Shared log writer of the stand-ins: one line a call, appended to App_Data/wallet.log under the site
// (or wallet.log beside the process).
using System;
using System.IO;
using Newtonsoft.Json;

namespace Stubs
{
    public static class LogFile
    {
        static readonly object locker = new object();

        public static string Path
        {
            get
            {
                var site = System.Web.Hosting.HostingEnvironment.IsHosted ? System.IO.Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, "App_Data") : null;
                return System.IO.Path.Combine(site ?? AppDomain.CurrentDomain.BaseDirectory, "wallet.log");
            }
        }

        public static void Write(string level, string title, params object[] items)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {title}";
            foreach (var item in items)
            {
                if (item == null) continue;
                try { line += " | " + (item is string || item is Exception ? item.ToString() : JsonConvert.SerializeObject(item)); }
                catch { line += " | " + item; }
            }
            lock (locker)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                File.AppendAllText(Path, line + Environment.NewLine);
            }
        }
    }
}
