/*
 * Pairs a display name with an X509 certificate, and ToString returns only that name.
 */
using System.Security.Cryptography.X509Certificates;

namespace ValraRia.Model
{
    public class Certificate
    {
        public string Name { set; get; }
        public X509Certificate2 Value { set; get; }
		public override string ToString()
		{
			return Name;
		}
	}
}
