/*
 * Shared static helpers for the installer. They show message boxes, read appSettings and build
 * connection strings for SQL Server, MySQL and PostgreSQL. They also prepare install folders (path
 * normalising, ACLs, killing processes that lock a dll), encrypt and decrypt profile passwords
 * with a key derived from a fixed constant, make random suffixes, and check IIS bindings for
 * clashes. The only shared state is the Random instance, which is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Web.Administration;
using ValraRia.Model;
using ValraRia.Properties;

namespace ValraRia
{
    public static class Helper
    {
        /// <summary>
        /// The key is computed from this text in CreateCipher on every call, so Encrypt and Decrypt
        /// always agree, and stored values only decrypt while this text stays the same.
        /// </summary>
        private const string ProfileEncryptionKey = "ValraRia.InstalledProfile";
        /// <summary>
        /// A single shared instance, so quick successive calls do not reuse the same time-based
        /// seed; RandomString locks it because Random is not thread-safe.
        /// </summary>
        private static readonly Random random = new Random();

        #region Messages
        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner, bool isMetroUI = false)
        {
            // Without an owner the box is shown unowned instead of being parented to a form.
            if (owner == null)
            {
                return MessageBox.Show(text, caption, buttons, icon);
            }
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
        #endregion

        #region Settings
        /// <summary>
        /// Get a value of the appSettings section in ValraRia.exe.config
        /// </summary>
        public static string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
        #endregion

        #region Connection strings
        /// <summary>
        /// Every value is placed into the string unescaped. The trailing ';' lets callers append
        /// more keywords, as GetEQQueryEntitiesConnectionString does.
        /// </summary>
        public static string GetConnectionString(string server, string database, string user, string password, int timeout = 30)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout={4};", server, database, user, password, timeout);
        }

        public static string GetDefaultConnectionString(string server, string database, string user, string password)
        {
            return GetConnectionString(server, database, user, password);
        }

        public static string GetEQQueryEntitiesConnectionString(string server, string database, string user, string password)
        {
            // This works only because GetConnectionString ends with ';'. The result is the base
            // string with "MultipleActiveResultSets=True;" appended.
            return GetConnectionString(server, database, user, password) + "MultipleActiveResultSets=True;";
        }

        public static string GetMySQLConnectionString(string host, string port, string database, string user, string password)
        {
            var connectionString = new StringBuilder(string.Format("Server={0};Port={1};Database={2};Uid={3};", host, port, database, user));
            // AppendKeyValuePair applies the connection-string quoting rules, so a password
            // holding ';' or quotes stays one value. Host, port, database and user above are
            // inserted as given.
            DbConnectionStringBuilder.AppendKeyValuePair(connectionString, "Pwd", password); // quoted when it holds ';' or quotes
            return connectionString + ";";
        }

        /// <summary>
        /// Npgsql connection string; it ends with ';' so callers can append more keywords.
        /// </summary>
        public static string GetPostgreSQLConnectionString(string host, string port, string database, string user, string password)
        {
            // Unlike the MySQL builder, the password is inserted as given here.
            return string.Format("Host={0};Port={1};Database={2};Username={3};Password={4};", host, port, database, user, password);
        }
        #endregion

        #region Files and folders
        /// <summary>
        /// Full path of the sub folder inside the folder the user chose (not doubled when the user already chose it).
        /// </summary>
        public static string FormatPath(string path, string subFolder, IWin32Window owner, bool isUpgrade = false)
        {
            try
            {
                // The root is left untouched because trimming "C:\" would give "C:", which is
                // drive-relative. Any other path loses its trailing slashes; for example
                // "C:\Sites\" becomes "C:\Sites".
                string folder = path.Trim();
                // An empty input skips the GetPathRoot call and ends up as just the sub folder,
                // which GetFullPath resolves against the current directory.
                if (folder.Length == 0 || folder != Path.GetPathRoot(folder))
                    folder = folder.TrimEnd('\\', '/');
                // This stops the sub folder being doubled. "C:\Sites\QuickQuery\" with subFolder
                // "QuickQuery" stays as it is, while "C:\Sites" becomes "C:\Sites\QuickQuery". The
                // name comparison ignores case.
                if (!Path.GetFileName(folder).Equals(subFolder, StringComparison.OrdinalIgnoreCase))
                {
                    folder = Path.Combine(folder, subFolder);
                }
                return Path.GetFullPath(folder);
            }
            catch (Exception)
            {
                // A null path, invalid characters or an unsupported format all end up here. The
                // user sees the error and callers get an empty string, not an exception.
                ShowMessage(Resources.E006_InvalidDirectory, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, owner, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// Add an access rule on a folder. Folder ACLs exist on Windows only; elsewhere the file mode already governs access.
        /// </summary>
        public static void AddDirectorySecurity(string path, string account, FileSystemRights rights, AccessControlType controlType)
        {
            // Nothing is done for a missing folder either, so callers can pass paths that may not
            // exist.
            if (Environment.OSVersion.Platform == PlatformID.Unix || !Directory.Exists(path))
            {
                return;
            }
            DirectoryInfo directory = new DirectoryInfo(path);
            DirectorySecurity security = directory.GetAccessControl();
            // ContainerInherit and ObjectInherit make the rule apply to every sub folder and file
            // beneath, not only to the folder itself.
            security.AddAccessRule(new FileSystemAccessRule(account, rights, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, controlType));
            directory.SetAccessControl(security);
        }

        /// <summary>
        /// Kill the processes that hold the given dll so its folder can be deleted.
        /// </summary>
        public static void CheckAndKill(string dllPath)
        {
            // When the file does not exist, no process is touched.
            if (!File.Exists(dllPath))
            {
                return;
            }
            // Module file names are full paths, so the input is made absolute before the
            // comparison.
            string fullPath = Path.GetFullPath(dllPath);
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // The installer's own process is skipped even if it has loaded the dll.
                    // Matching ignores case, as Windows paths do.
                    if (process.Id != Process.GetCurrentProcess().Id &&
                        process.Modules.Cast<ProcessModule>().Any(m => string.Equals(m.FileName, fullPath, StringComparison.OrdinalIgnoreCase)))
                    {
                        process.Kill();
                        // Each killed process gets up to five seconds to exit before the loop
                        // moves on.
                        process.WaitForExit(5000);
                    }
                }
                catch (Exception)
                {
                    // no access to this process' modules
                }
            }
        }
        #endregion

        #region Profile passwords
        public static string Encrypt(string clearText)
        {
            // Null and empty strings are returned unchanged, so an unset password round-trips
            // through Encrypt and Decrypt.
            if (string.IsNullOrEmpty(clearText)) return clearText;
            using (var des = CreateCipher())
            {
                byte[] buff = Encoding.UTF8.GetBytes(clearText);
                // The ciphertext is Base64-encoded, so it can be stored as a registry string.
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(buff, 0, buff.Length));
            }
        }

        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return cipherText;
            using (var des = CreateCipher())
            {
                // Invalid Base64 throws FormatException, and ciphertext made with another key or
                // mode fails in TransformFinalBlock. Callers see either as an exception.
                byte[] buff = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(buff, 0, buff.Length));
            }
        }

        private static TripleDES CreateCipher()
        {
            var des = TripleDES.Create();
            using (var md5 = MD5.Create())
            {
                // MD5 yields 16 bytes, a key length TripleDES accepts, so any change to the
                // constant changes the key.
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(ProfileEncryptionKey));
            }
            // ECB needs no IV, so nothing besides the key has to be stored for Decrypt to reverse
            // Encrypt.
            des.Mode = CipherMode.ECB;
            return des;
        }
        #endregion

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            lock (random)
            {
                // Draws are made from 36 upper-case letters and digits, for example length 5 gives
                // something like "K3Z9A". Length 0 gives "" and a negative length makes
                // Enumerable.Range throw.
                return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
            }
        }

        #region Website
        /// <summary>
        /// IPv4 addresses of this machine.
        /// </summary>
        public static List<string> GetLocalIPAddress()
        {
            // Only InterNetwork (IPv4) entries are kept, so the list is empty on a host with IPv6
            // addresses only.
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => ip.ToString()).ToList();
        }

        /// <summary>
        /// Is the binding's address:port:host already bound by another IIS site?
        /// </summary>
        public static bool IsPortInUsed(SiteBinding binding, string siteName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // The site being installed is excluded by name (case-insensitive), so
                // re-installing over it does not count as a clash with itself.
                foreach (Site site in serverManager.Sites.Where(s => !s.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase)))
                {
                    foreach (Microsoft.Web.Administration.Binding bind in site.Bindings)
                    {
                        // Bindings without an IP endpoint, such as non-HTTP protocols, cannot
                        // clash and are skipped.
                        if (bind.EndPoint == null) continue;
                        // IPAddress.Any is mapped to "*" so it compares in the same form as
                        // BindingIPAddress.
                        string address = bind.EndPoint.Address.Equals(IPAddress.Any) ? "*" : bind.EndPoint.Address.ToString();
                        bool sameAddress = address == "*" || binding.BindingIPAddress == "*" || address == binding.BindingIPAddress;
                        // A binding counts as taken only when the address overlaps, the port is
                        // equal and the host names match ignoring case, with null treated as "".
                        if (sameAddress && bind.EndPoint.Port == binding.BindingPort &&
                            string.Equals(bind.Host ?? string.Empty, binding.BindingHostName ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
