// Stand-in for Microsoft.Web.Administration.Binding and BindingCollection ("ip:port:host" binding information).
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace Microsoft.Web.Administration
{
    public class Binding
    {
        internal Binding(string bindingInformation, string protocol)
        {
            BindingInformation = bindingInformation;
            Protocol = protocol;
        }

        public string Protocol { get; }
        public string BindingInformation { get; }
        public byte[] CertificateHash { get; set; }
        public string CertificateStoreName { get; set; }

        /// <summary>Host header: the part after the second colon.</summary>
        public string Host
        {
            get
            {
                var parts = BindingInformation.Split(':');
                return parts.Length > 2 ? parts[2] : string.Empty;
            }
        }

        /// <summary>The address and port; "*" stands for all addresses (0.0.0.0).</summary>
        public IPEndPoint EndPoint
        {
            get
            {
                var parts = BindingInformation.Split(':');
                var address = parts[0] == "*" || parts[0].Length == 0 ? IPAddress.Any : IPAddress.Parse(parts[0]);
                return new IPEndPoint(address, int.Parse(parts[1]));
            }
        }
    }

    public class BindingCollection : IEnumerable<Binding>
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public int Count => _bindings.Count;

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var binding = new Binding(bindingInformation, bindingProtocol);
            _bindings.Add(binding);
            return binding;
        }

        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            var binding = Add(bindingInformation, "https");
            binding.CertificateHash = certificateHash;
            binding.CertificateStoreName = certificateStoreName;
            return binding;
        }

        public void RemoveAt(int index)
        {
            _bindings.RemoveAt(index);
        }

        public IEnumerator<Binding> GetEnumerator() => _bindings.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
