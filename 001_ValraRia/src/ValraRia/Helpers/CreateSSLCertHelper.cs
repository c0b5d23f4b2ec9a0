/*
 * Installs TLS certificates into the local machine's Windows certificate stores and returns a
 * display name for the installed certificate. A self-signed certificate can be generated and
 * placed in both the root and personal stores. Otherwise a .cer, .pfx or .p7b file is loaded,
 * installed and then read back from the store by serial number. Each file path checks that the
 * stored copy has a private key; if it lacks one, the user is asked through the injected notifier
 * whether to repair it, and refusing aborts with an exception. Store work is delegated to
 * CertificateHelper and Helper, while this class only sequences the steps.
 */
using ValraRia.Model;
using ValraRia.Properties;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace ValraRia.Helpers
{
    public class CreateSSLCertHelper
    {
        /// <summary>
        /// Used only to ask whether a missing private key should be repaired, so it must be set
        /// before CreateCertFromFile reaches that prompt.
        /// </summary>
        private readonly IUserNotifier _notifier;
        public CreateSSLCertHelper(IUserNotifier notifier)
        {
            _notifier = notifier;
        }

        /// <summary>
        /// Generates a self-signed certificate for the LocalMachine location and installs it first
        /// as a trusted root, then in the personal (My) store. It returns the friendlyName argument
        /// unchanged rather than reading anything back from the certificate.
        /// </summary>
        public string CreateCertSelfSigned(string friendlyName, string certSubjectName)
        {
            X509Certificate2 newCert = (X509Certificate2)CertificateHelper.CreateSelfSignedCertificate(certSubjectName, friendlyName, StoreLocation.LocalMachine, true);
            CertificateHelper.InstallWindowsRootCertificate(newCert, StoreLocation.LocalMachine);
            CertificateHelper.InstallWindowsCertificate(newCert, StoreName.My.ToString(), StoreLocation.LocalMachine);
            return friendlyName;
        }

        /// <summary>
        /// Chooses the import path by file extension, installs the certificate, verifies its
        /// private key and returns a display name. The extension match is case-sensitive, so
        /// "site.CER" falls to the default branch and throws the unsupported-type exception. The
        /// target store is storeName only when it equals certStoreWebHosting; any other value is
        /// replaced by My. The password is used only for .pfx files.
        /// </summary>
        public string CreateCertFromFile(string fileName, string password, string storeName, string certStoreWebHosting)
        {
            string ext = Path.GetExtension(fileName);
            X509Certificate2 cert = new X509Certificate2();
            switch (ext)
            {
                case ".cer":
                    cert = new X509Certificate2(fileName);
                    var storeNameCer = storeName.Equals(certStoreWebHosting) ? storeName : StoreName.My.ToString();
                    CertificateHelper.InstallWindowsCertificate(cert, storeNameCer, StoreLocation.LocalMachine);
                    // Re-reads the certificate from the store by serial number so that
                    // HasPrivateKey reflects the installed copy, not the object loaded from the
                    // file; this check decides whether the repair prompt appears.
                    cert = CertificateHelper.GetCertificateBySerialNumber(StoreLocation.LocalMachine, cert.SerialNumber);
                    if (!cert.HasPrivateKey)
                    {
                        // Yes runs the repair on the stored certificate and then goes on to return
                        // its name. Any other answer throws, leaving the certificate already
                        // installed in the store.
                        if (_notifier.AskYesNo(Resources.I037_MissingPrivateKeyRepair, Resources.Title_Common, MessageBoxIcon.Error, true) == DialogResult.Yes)
                        {
                            Helper.RepairCertPrivateKey(cert.SerialNumber, storeNameCer);
                        }
                        else
                        {
                            throw new Exception(Resources.E017_MissingPrivateKey);
                        }
                        
                    }
                    // The display name is FriendlyName when set; otherwise it is the subject with
                    // a leading "CN=" removed. For example, a subject of "CN=host, O=Org" yields
                    // "host, O=Org", while "O=Org, CN=host" is returned whole because the prefix
                    // test only matches at index 0.
                    return (string.IsNullOrEmpty(cert.FriendlyName) ? cert.SubjectName.Name.IndexOf("CN=") == 0 ? cert.SubjectName.Name.Substring(3) : cert.SubjectName.Name : cert.FriendlyName);
                case ".pfx":
                    var data = ReadFile(fileName);
                    // PersistKeySet with MachineKeySet keeps the imported private key in the
                    // machine key store, so it outlives this object and is reachable from the
                    // LocalMachine store.
                    cert.Import(data, password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
                    var storeNamePfx = storeName.Equals(certStoreWebHosting) ? storeName : StoreName.My.ToString();
                    CertificateHelper.InstallWindowsCertificate(cert, storeNamePfx, StoreLocation.LocalMachine);
                    cert = CertificateHelper.GetCertificateBySerialNumber(StoreLocation.LocalMachine, cert.SerialNumber);
                    if (!cert.HasPrivateKey)
                    {
                        if (_notifier.AskYesNo(Resources.I037_MissingPrivateKeyRepair, Resources.Title_Common, MessageBoxIcon.Error, true) == DialogResult.Yes)
                        {
                            Helper.RepairCertPrivateKey(cert.SerialNumber, storeNamePfx);
                        }
                        else
                        {
                            throw new Exception(Resources.E017_MissingPrivateKey);
                        }
                    }
                    return (string.IsNullOrEmpty(cert.FriendlyName) ? cert.SubjectName.Name.IndexOf("CN=") == 0 ? cert.SubjectName.Name.Substring(3) : cert.SubjectName.Name : cert.FriendlyName);
                // A PKCS#7 bundle may hold one certificate or several; an empty bundle jumps to
                // the default branch and throws.
                case ".p7b":
                    var certificates = new X509Certificate2Collection();
                    certificates.Import(fileName);
                    if (certificates.Count > 0)
                    {
                        if (certificates.Count > 1)
                        {
                            var name = string.Empty;
                            var certCAs = new X509Certificate2Collection();
                            var certOwners = new X509Certificate2Collection();
                            for (var i = 0; i < certificates.Count; i++)
                            {
                                var isCA = false;
                                // A certificate counts as a CA only if its Basic Constraints
                                // extension says so; one without that extension stays in the owner
                                // group.
                                foreach (X509Extension x509Ext in certificates[i].Extensions)
                                {
                                    var extension = x509Ext as X509BasicConstraintsExtension;
                                    if (extension != null)
                                    {
                                        isCA = extension.CertificateAuthority;
                                        break;
                                    }
                                }
                                if (isCA)
                                {
                                    certCAs.Add(certificates[i]);
                                }
                                else
                                {
                                    certOwners.Add(certificates[i]);
                                }
                            }
                            if (certCAs.Count > 0)
                            {
                                var publishType = "CA";
                                // CA certificates are installed first, into the store named CA,
                                // regardless of the storeName argument.
                                CertificateHelper.InstallWindowsCertificates(certCAs, publishType, StoreLocation.LocalMachine);
                            }
                            if (certOwners.Count > 0)
                            {
                                var storeNameP7bUpload = storeName.Equals(certStoreWebHosting) ? storeName : StoreName.My.ToString();
                                // When there are several non-CA certificates, only the last one in
                                // bundle order is installed and named. For example, owners [A, B]
                                // installs only B.
                                cert = certOwners[certOwners.Count - 1];
                                CertificateHelper.InstallWindowsCertificate(cert, storeNameP7bUpload, StoreLocation.LocalMachine);
                                cert = cert = CertificateHelper.GetCertificateBySerialNumber(StoreLocation.LocalMachine, cert.SerialNumber);
                                if (!cert.HasPrivateKey)
                                {
                                    if (_notifier.AskYesNo(Resources.I037_MissingPrivateKeyRepair, Resources.Title_Common, MessageBoxIcon.Error, true) == DialogResult.Yes)
                                    {
                                        Helper.RepairCertPrivateKey(cert.SerialNumber, storeNameP7bUpload);
                                    }
                                    else
                                    {
                                        throw new Exception(Resources.E017_MissingPrivateKey);
                                    }
                                }
                                return (string.IsNullOrEmpty(cert.FriendlyName) ? cert.SubjectName.Name.IndexOf("CN=") == 0 ? cert.SubjectName.Name.Substring(3) : cert.SubjectName.Name : cert.FriendlyName);
                            }
                            // Reached only when every certificate in the bundle is a CA; after
                            // installing them, the method still throws as unsupported.
                            goto default;
                        }
                        else
                        {
                            var storeNameP7b = storeName.Equals(certStoreWebHosting) ? storeName : StoreName.My.ToString();
                            // A single-certificate bundle is installed directly, without checking
                            // whether it is a CA.
                            cert = certificates[0];
                            CertificateHelper.InstallWindowsCertificate(cert, storeNameP7b, StoreLocation.LocalMachine);
                            cert = cert = CertificateHelper.GetCertificateBySerialNumber(StoreLocation.LocalMachine, certificates[0].SerialNumber);
                            if (!cert.HasPrivateKey)
                            {
                                if (_notifier.AskYesNo(Resources.I037_MissingPrivateKeyRepair, Resources.Title_Common, MessageBoxIcon.Error, true) == DialogResult.Yes)
                                {
                                    Helper.RepairCertPrivateKey(cert.SerialNumber, storeNameP7b);
                                }
                                else
                                {
                                    throw new Exception(Resources.E017_MissingPrivateKey);
                                }
                            }
                            return (string.IsNullOrEmpty(cert.FriendlyName) ? cert.SubjectName.Name.IndexOf("CN=") == 0 ? cert.SubjectName.Name.Substring(3) : cert.SubjectName.Name : cert.FriendlyName);
                        }
                    }
                    else
                    {
                        goto default;
                    }
                default:
                    throw new Exception("Not support type of certificate");
            }
        }

        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length with one Read call; the
        /// catch only rethrows, so open or read errors reach the caller of CreateCertFromFile.
        /// </summary>
        private static byte[] ReadFile(string fileName)
        {
            try
            {
                FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                int size = (int)f.Length;
                byte[] data = new byte[size];
                size = f.Read(data, 0, size);
                f.Close();
                return data;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
