using System;
using System.IO;
using System.Linq;
using Console.Core.Sync.Tools;
using Console.Model;

namespace Console.Core
{
    /// <summary>
    /// Runs when the window closes: trims the cache of data files fetched from devices to
    /// CacheLimitMB, oldest first, then ends the program.
    /// </summary>
    internal static class DataFileCleanup
    {
        public static void Run()
        {
            long limitMB;
            if (!long.TryParse(DC.Cfg.GetStrValue(DCBaseConfig.CacheLimitMB), out limitMB))
                limitMB = 100;
            GHelp.DoWork(() =>
            {
                try
                {
                    var files = new DirectoryInfo(Const.FETCH_STORAGE_DIR).GetFiles("*", SearchOption.AllDirectories)
                        .OrderBy(f => f.LastWriteTimeUtc).ToList();
                    long total = files.Sum(f => f.Length);
                    foreach (var f in files.TakeWhile(f => total > limitMB * 1024 * 1024))
                    {
                        total -= f.Length;
                        f.Delete();
                    }
                }
                catch (Exception)
                {
                }
                DC.ForceClose();
            });
        }
    }
}
