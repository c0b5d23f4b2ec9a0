// Stand-in for Portable.Licensing.License (package Portable.Licensing): a licence read from signed XML.
// Format (whitespace between elements is ignored; other elements are signed with the rest but not read):
//   <License><Id>guid</Id><Type>Trial|Standard</Type><Expiration>2027-12-31T00:00:00Z</Expiration>
//     <ProductFeatures><Feature name="eqq-server">5</Feature>...</ProductFeatures>
//     <Signature>base64</Signature></License>
// The signature is ECDSA P-256 with SHA-256 (DER-encoded, as `openssl dgst -sha256 -sign` writes it) over the UTF-8 text of
// the License element without its Signature element, written without formatting (XElement.ToString(DisableFormatting)).
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Portable.Licensing
{
    public enum LicenseType
    {
        Trial,
        Standard
    }

    public class License
    {
        private readonly XElement xml;

        public Guid Id { get; private set; }
        public LicenseType Type { get; private set; }
        /// <summary>Expiry moment in UTC.</summary>
        public DateTime Expiration { get; private set; }
        public LicenseAttributes ProductFeatures { get; private set; }

        private License(XElement root)
        {
            xml = root;
            // A missing Id or Expiration throws here, whereas Portable.Licensing gives Guid.Empty
            // and DateTime.MaxValue for them.
            Id = XmlConvert.ToGuid(Required("Id"));
            var type = Required("Type");
            if (!Enum.IsDefined(typeof(LicenseType), type))
                throw new FormatException("License has an unknown <Type>.");
            Type = (LicenseType)Enum.Parse(typeof(LicenseType), type);
            Expiration = XmlConvert.ToDateTime(Required("Expiration"), XmlDateTimeSerializationMode.Utc);
            ProductFeatures = new LicenseAttributes(root.Element("ProductFeatures"));
        }

        /// <summary>Reads a licence; throws (XmlException, FormatException, ...) when the text is not a well-formed licence.
        /// The signature is not checked here: call VerifySignature.</summary>
        public static License Load(string xmlText)
        {
            var root = XDocument.Parse(xmlText).Root;
            if (root.Name != "License")
                throw new FormatException("The document is not a <License>.");
            return new License(root);
        }

        /// <summary>True only when the licence carries a signature that the given public key
        /// (base64 DER SubjectPublicKeyInfo of an EC key) verifies over the licence's content.</summary>
        public bool VerifySignature(string publicKey)
        {
            try
            {
                var signatureElements = xml.Elements("Signature").ToList();
                if (signatureElements.Count != 1)
                    return false;
                var key = PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)) as ECPublicKeyParameters;
                if (key == null)
                    return false;
                var unsigned = new XElement(xml);
                unsigned.Elements("Signature").Remove();
                var data = Encoding.UTF8.GetBytes(unsigned.ToString(SaveOptions.DisableFormatting));
                var verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
                verifier.Init(false, key);
                verifier.BlockUpdate(data, 0, data.Length);
                return verifier.VerifySignature(Convert.FromBase64String(signatureElements[0].Value));
            }
            catch (Exception)
            {
                // A key or signature that cannot be read verifies nothing.
                return false;
            }
        }

        private string Required(string name)
        {
            var element = xml.Element(name);
            if (element == null)
                throw new FormatException(string.Format("License has no <{0}>.", name));
            return element.Value;
        }
    }
}
