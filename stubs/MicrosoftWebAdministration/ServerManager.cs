// Stands in for Microsoft.Web.Administration (IIS management), which is not served: the web sites
// and their bindings, read from the IIS configuration file (applicationHost.config) that the
// environment variable APPLICATIONHOST_CONFIG names. With no such file there are no sites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType
    {
        NetworkService = 2,
    }

    public sealed class ServerManager : IDisposable
    {
        public const string ConfigPathVariable = "APPLICATIONHOST_CONFIG";

        public ServerManager()
        {
            var path = Environment.GetEnvironmentVariable(ConfigPathVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            var sites = XDocument.Load(path).Root?.Element("system.applicationHost")?.Element("sites");
            if (sites == null)
            {
                return;
            }
            foreach (var site in sites.Elements("site"))
            {
                Sites.Add(new Site((string)site.Attribute("name"),
                    site.Element("bindings")?.Elements("binding").Select(b => new Binding((string)b.Attribute("protocol"))) ?? Enumerable.Empty<Binding>()));
            }
        }

        public List<Site> Sites { get; } = new List<Site>();

        public void Dispose()
        {
        }
    }

    public sealed class Site
    {
        internal Site(string name, IEnumerable<Binding> bindings)
        {
            Name = name;
            Bindings = bindings.ToList();
        }

        public string Name { get; }

        public List<Binding> Bindings { get; }
    }

    public sealed class Binding
    {
        internal Binding(string protocol)
        {
            Protocol = protocol;
        }

        public string Protocol { get; }
    }
}
