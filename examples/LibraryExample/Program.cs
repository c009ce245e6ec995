/*
 * Exercises a cache resolved from the container and a licence read from a file or built-in text,
 * printing each result. Main returns 1 when the licence cannot be parsed and 0 otherwise.
 */
using System;
using System.IO;
using EvneNo.Console;
using EvneNo.Console.Security;
using EvneNo.Unity;
using Unity;

// Does a host's part: registers the library's services in its container, then calls two jobs.
// Usage: LibraryExample [licence file]
static class Program
{
    static int Main(string[] args)
    {
        UnityContainerProvider.Instance.RegisterInstance<IDataCache>(new SimpleDataCache());
        var cache = UnityContainerProvider.Resolve<IDataCache>();
        var builds = 0;
        for (var i = 0; i < 2; i++)
        {
            // The factory counts its calls in builds, so the two printed values show whether the
            // second lookup reused the first value.
            var value = cache.GetGlobal(CacheKeys.License, () => new CacheCreationResult<string>("built " + ++builds, TimeSpan.FromMinutes(1)));
            Console.WriteLine("Cache: {0}", value);
        }

        // Without an argument, the built-in licence expired yesterday: today minus one day,
        // written as yyyyMMdd.
        var text = args.Length > 0 ? File.ReadAllText(args[0])
            : "[MELVIZALicense]\nName=Example\nDCVER_MIN=9.-1\nExpire=" + DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + "\n[MELVIZAFeatureAdmin]\nALLFEATURES=Yes\n";
        var license = License.ParseLicense(text);
        if (license == null)
        {
            Console.WriteLine("Licence: not readable");
            return 1;
        }
        var permissions = new PermissionInfoCollection { new PermissionInfo<int>((int)Permission.Reports, PermissionType.Code, 1) };
        var result = license.Validate();
        license.UpdateCodePermissions(permissions);
        Console.WriteLine("Licence for {0}: {1}, expires {2}; permissions left: {3}", license.Name, result, license.ExpirationAsString, permissions.Count);
        return 0;
    }
}
