// Stand-in for Microsoft.Web.Administration.ServerManager: IIS state (sites, bindings, application pools, sslFlags)
// kept in an XML file: $IIS_APPLICATIONHOST_FILE, else /var/lib/iis-standin/applicationHost.xml. A first run seeds
// what a fresh IIS holds (DefaultAppPool and "Default Web Site" on *:80).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private readonly string _path;

        public ServerManager()
        {
            _path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_FILE");
            if (string.IsNullOrEmpty(_path))
            {
                _path = Path.Combine("/var/lib/iis-standin", "applicationHost.xml");
            }
            ApplicationPools = new ApplicationPoolCollection();
            Sites = new SiteCollection(this);
            SiteAccessSections = new XElement("locations");
            if (File.Exists(_path))
            {
                Load(XDocument.Load(_path).Root);
            }
            else
            {
                Seed();
                CommitChanges();
            }
        }

        public ApplicationPoolCollection ApplicationPools { get; }

        public SiteCollection Sites { get; }

        /// <summary>Per-site system.webServer/security/access attributes.</summary>
        internal XElement SiteAccessSections { get; private set; }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(this);
        }

        /// <summary>
        /// Rewrites the whole XML file from memory on each call; nothing in IIS itself is changed.
        /// </summary>
        public void CommitChanges()
        {
            var root = new XElement("applicationHost",
                new XElement("applicationPools", ApplicationPools.Select(p => new XElement("add",
                    new XAttribute("name", p.Name),
                    new XAttribute("managedRuntimeVersion", p.ManagedRuntimeVersion ?? string.Empty),
                    new XAttribute("enable32BitAppOnWin64", p.Enable32BitAppOnWin64)))),
                new XElement("sites", Sites.Select(s => s.ToXml())),
                SiteAccessSections);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            new XDocument(root).Save(_path);
        }

        /// <summary>
        /// Empty here because there is nothing to release; changes not passed to CommitChanges are
        /// lost, as they are with the library.
        /// </summary>
        public void Dispose()
        {
        }

        private void Seed()
        {
            var pool = ApplicationPools.Add("DefaultAppPool");
            pool.ManagedRuntimeVersion = "v4.0";
            var site = Sites.Add("Default Web Site", "http", "*:80:", "/var/www/html");
            site.ApplicationDefaults.ApplicationPoolName = pool.Name;
            site.Applications[0].ApplicationPoolName = pool.Name;
        }

        private void Load(XElement root)
        {
            foreach (var p in root.Element("applicationPools").Elements("add"))
            {
                var pool = ApplicationPools.Add((string)p.Attribute("name"));
                pool.ManagedRuntimeVersion = (string)p.Attribute("managedRuntimeVersion");
                pool.Enable32BitAppOnWin64 = (bool)p.Attribute("enable32BitAppOnWin64");
            }
            foreach (var s in root.Element("sites").Elements("site"))
            {
                Sites.Load(s);
            }
            SiteAccessSections = root.Element("locations") ?? new XElement("locations");
        }
    }
}
