/*
 * Describes one site binding by type, host name, port and IP address, plus a Certificate for SSL.
 */
namespace ValraRia.Model
{
    public class SiteBinding
    {
        public string BindingType { set; get; }
        public string BindingHostName { set; get; }
        public int BindingPort { set; get; }
        public string BindingIPAddress { set; get; }
		public Certificate BindingSSLCertificate { set; get; }
	}
}
