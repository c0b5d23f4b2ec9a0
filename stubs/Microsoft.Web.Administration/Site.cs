// Stand-in for Microsoft.Web.Administration.Site, SiteCollection, the site's root application and virtual directory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Starting, Started, Stopping, Stopped }

    /// <summary>
    /// Carries no Id, unlike the library's Site, so code that reads a site's id does not build
    /// against this stub.
    /// </summary>
    public class Site
    {
        internal Site(string name)
        {
            Name = name;
            Bindings = new BindingCollection();
            Applications = new List<SiteApplication>();
            ApplicationDefaults = new ApplicationDefaults();
            State = ObjectState.Started;
        }

        public string Name { get; }
        public BindingCollection Bindings { get; }
        /// <summary>The site's applications; [0] is the root application "/".</summary>
        public List<SiteApplication> Applications { get; }
        public ApplicationDefaults ApplicationDefaults { get; }
        public ObjectState State { get; private set; }

        /// <summary>
        /// Only sets State here, and no server process is started or stopped; the state is kept
        /// only once CommitChanges writes it, unlike the library, which acts on the running site at
        /// once.
        /// </summary>
        public ObjectState Start()
        {
            State = ObjectState.Started;
            return State;
        }

        public ObjectState Stop()
        {
            State = ObjectState.Stopped;
            return State;
        }

        internal XElement ToXml()
        {
            return new XElement("site",
                new XAttribute("name", Name),
                new XAttribute("state", State),
                new XAttribute("applicationPool", ApplicationDefaults.ApplicationPoolName ?? string.Empty),
                new XElement("bindings", Bindings.Select(b => new XElement("binding",
                    new XAttribute("protocol", b.Protocol),
                    new XAttribute("bindingInformation", b.BindingInformation),
                    new XAttribute("certificateHash", b.CertificateHash == null ? string.Empty : Convert.ToBase64String(b.CertificateHash)),
                    new XAttribute("certificateStoreName", b.CertificateStoreName ?? string.Empty)))),
                Applications.Select(a => new XElement("application",
                    new XAttribute("path", a.Path),
                    new XAttribute("applicationPool", a.ApplicationPoolName ?? string.Empty),
                    a.VirtualDirectories.Select(v => new XElement("virtualDirectory",
                        new XAttribute("path", v.Path),
                        new XAttribute("physicalPath", v.PhysicalPath))))));
        }
    }

    public class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    /// <summary>An IIS application (named Application in IIS; renamed so it does not clash with WinForms' Application).</summary>
    public class SiteApplication
    {
        internal SiteApplication(string path)
        {
            Path = path;
            VirtualDirectories = new VirtualDirectoryCollection();
        }

        public string Path { get; }
        public string ApplicationPoolName { get; set; }
        public VirtualDirectoryCollection VirtualDirectories { get; }
    }

    public class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }

    public class VirtualDirectoryCollection : List<VirtualDirectory>
    {
        public VirtualDirectory this[string path] => this.FirstOrDefault(v => v.Path == path);
    }

    public class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> _sites = new List<Site>();
        private readonly ServerManager _manager;

        internal SiteCollection(ServerManager manager)
        {
            _manager = manager;
        }

        public Site this[string name] =>
            _sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds an https site bound with a certificate from the "My" store.</summary>
        public Site Add(string name, string bindingInformation, string physicalPath, byte[] certificateHash)
        {
            var site = NewSite(name, physicalPath);
            site.Bindings.Add(bindingInformation, certificateHash, "My");
            return site;
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            var site = NewSite(name, physicalPath);
            site.Bindings.Add(bindingInformation, bindingProtocol);
            return site;
        }

        public void Remove(Site site)
        {
            _sites.Remove(site);
            _manager.SiteAccessSections.Elements("location")
                .Where(l => (string)l.Attribute("path") == site.Name).Remove();
        }

        internal void Load(XElement element)
        {
            var site = new Site((string)element.Attribute("name"));
            if ((string)element.Attribute("state") == ObjectState.Stopped.ToString())
            {
                site.Stop();
            }
            site.ApplicationDefaults.ApplicationPoolName = (string)element.Attribute("applicationPool");
            foreach (var b in element.Element("bindings").Elements("binding"))
            {
                var hash = (string)b.Attribute("certificateHash");
                var binding = site.Bindings.Add((string)b.Attribute("bindingInformation"), (string)b.Attribute("protocol"));
                binding.CertificateHash = string.IsNullOrEmpty(hash) ? null : Convert.FromBase64String(hash);
                binding.CertificateStoreName = (string)b.Attribute("certificateStoreName");
            }
            foreach (var a in element.Elements("application"))
            {
                var app = new SiteApplication((string)a.Attribute("path")) { ApplicationPoolName = (string)a.Attribute("applicationPool") };
                foreach (var v in a.Elements("virtualDirectory"))
                {
                    app.VirtualDirectories.Add(new VirtualDirectory { Path = (string)v.Attribute("path"), PhysicalPath = (string)v.Attribute("physicalPath") });
                }
                site.Applications.Add(app);
            }
            _sites.Add(site);
        }

        private Site NewSite(string name, string physicalPath)
        {
            if (this[name] != null)
            {
                throw new ArgumentException("Cannot add duplicate collection entry of type 'site' with unique key attribute 'name' set to '" + name + "'");
            }
            var site = new Site(name);
            var root = new SiteApplication("/");
            root.VirtualDirectories.Add(new VirtualDirectory { Path = "/", PhysicalPath = physicalPath });
            site.Applications.Add(root);
            _sites.Add(site);
            return site;
        }

        public IEnumerator<Site> GetEnumerator() => _sites.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
