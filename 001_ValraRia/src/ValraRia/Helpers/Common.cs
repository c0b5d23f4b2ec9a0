/*
 * Carries out the installer's IIS, file-system, web.config, log and registry work. IIS work runs
 * through a new ServerManager for each operation and commits before disposing it. BindingSite
 * first prepares the application pool, then clears the site's bindings, then adds each binding
 * separately, so one failed binding does not stop the rest. Deployed files are copied or cleared
 * with retries. The site's web.config is edited as XML to set the control folder, database type
 * and connection strings. Errors are either logged through the notifier or shown in message boxes
 * owned by the notifier when it is a window, and most methods report failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using Newtonsoft.Json;
using ValraRia.Model;
using ValraRia.Properties;

namespace ValraRia.Helpers
{
    /// <summary>
    /// Installer work shared by the SQL Server, MySQL and PostgreSQL installations: IIS site, folders, scripts, logs and profiles.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Receives log entries, and also serves as the owner window of message boxes when it
        /// implements IWin32Window.
        /// </summary>
        private readonly IUserNotifier _notifier;

        public Common(IUserNotifier notifier)
        {
            _notifier = notifier;
        }

        /// <summary>
        /// Null when the notifier is not a window; Helper.ShowMessage then shows an unowned box.
        /// </summary>
        private IWin32Window Owner => _notifier as IWin32Window;

        /// <summary>Whether adding one of the bindings threw in the last BindingSite.</summary>
        public bool BindingFailed { get; private set; }

        #region Database types
        /// <summary>
        /// One entry per DBSystemName value, pairing the enum value with the name shown in the
        /// list.
        /// </summary>
        public List<DbTypeItemModel> GetDbTypeItems()
        {
            return new List<DbTypeItemModel>
            {
                new DbTypeItemModel { Value = Constants.DBSystemName.MSSQL, DisplayName = "SQL Server" },
                new DbTypeItemModel { Value = Constants.DBSystemName.MySQL, DisplayName = "MySQL" },
                new DbTypeItemModel { Value = Constants.DBSystemName.PostgreSQL, DisplayName = "PostgreSQL" }
            };
        }
        #endregion

        #region IIS
        /// <summary>
        /// Reading ApplicationPools makes ServerManager load the IIS configuration. That throws
        /// when IIS or its management API is not present, which is logged and reported as false.
        /// </summary>
        public bool CheckIIS()
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    var appPools = serverManager.ApplicationPools;
                }
                return true;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log("CheckIIS() Error", LogType.Error, JsonConvert.SerializeObject(ex)), false);
                return false;
            }
        }

        /// <summary>
        /// Pool names are sorted, with a "None" entry first. BindingSite treats "None" as a request
        /// to create a new pool named after the site. The default pool is DefaultAppPool when
        /// present, otherwise the first pool, and null when there are none.
        /// </summary>
        public GetItemsApplicationPoolModel GetItemsApplicationPool()
        {
            GetItemsApplicationPoolModel model = new GetItemsApplicationPoolModel();
            using (ServerManager serverManager = new ServerManager())
            {
                ApplicationPoolCollection appPools = serverManager.ApplicationPools;
                foreach (ApplicationPool ap in appPools)
                {
                    model.applicationPools.Add(new Item { Name = ap.Name, Value = ap.Name });
                    if (ap.Name == "DefaultAppPool")
                    {
                        model.defaultApplicationPool = ap;
                    }
                }
                if (model.defaultApplicationPool == null && appPools.Count > 0)
                {
                    model.defaultApplicationPool = appPools[0];
                }
            }
            model.applicationPools.Sort((x, y) => x.Name.CompareTo(y.Name));
            model.applicationPools.Insert(0, new Item { Name = "None", Value = "None" });
            return model;
        }

        public bool IsWebsiteExists(string siteName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                try
                {
                    // The indexer returns null for an unknown name; errors reading IIS are shown
                    // to the user and reported as false.
                    return serverManager.Sites[siteName] != null;
                }
                catch (Exception ex)
                {
                    Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner, true);
                    return false;
                }
            }
        }

        public WebsiteRemovalResult RemoveWebsite(string siteName, bool isUninstalling)
        {
            // Success is returned when no such site exists and when the site is removed but its
            // pool is kept.
            WebsiteRemovalResult result = WebsiteRemovalResult.Success;
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    Site existedSite = serverManager.Sites[siteName];
                    if (existedSite == null)
                    {
                        return result;
                    }
                    existedSite.Stop();
                    // The pool name is read before the site is removed, because the site object is
                    // gone afterwards.
                    string appPoolName = existedSite.ApplicationDefaults.ApplicationPoolName;
                    serverManager.Sites.Remove(existedSite);
                    serverManager.CommitChanges();

                    // Only when uninstalling: remove the application pool too
                    ApplicationPool appPool = isUninstalling && !string.IsNullOrEmpty(appPoolName) ? serverManager.ApplicationPools[appPoolName] : null;
                    if (appPool != null)
                    {
                        try
                        {
                            // The site removal has already been committed, so only other sites'
                            // applications count as users of the pool. If the pool is still in use
                            // the user is asked; answering No keeps it and the result stays
                            // Success.
                            bool inUse = serverManager.Sites.Any(site => site.Applications.Any(app => string.Equals(app.ApplicationPoolName, appPoolName, StringComparison.OrdinalIgnoreCase)));
                            if (!inUse || Helper.ShowMessage(Resources.I026_EQQFormRemoveInUsedAppPool,
                                    Resources.Title_Common + " - Removing Application Pool", MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning, Owner, true) == DialogResult.Yes)
                            {
                                serverManager.ApplicationPools.Remove(appPool);
                                serverManager.CommitChanges();
                                result = WebsiteRemovalResult.AppPoolRemoved;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure removing the pool is only a warning; the site has already
                            // been removed and the result stays Success.
                            Helper.ShowMessage(ex.Message, Resources.Title_Common + " - Removing Application Pool", MessageBoxButtons.OK, MessageBoxIcon.Warning, Owner, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner, true);
                return WebsiteRemovalResult.Error;
            }
            return result;
        }

        /// <summary>
        /// Create or update the IIS site with the bindings; returns the application pool the site runs in.
        /// </summary>
        public string BindingSite(string applicationPool, string siteName, BindingList<SiteBinding> siteBindings, string pathPackage, bool sslRequire, string clientSslFlag)
        {
            BindingFailed = false;
            // "None" is the placeholder that GetItemsApplicationPool inserts. A new pool named
            // after the site is created instead. An exception from RegisterNewApplicationPool is
            // not caught here and propagates to the caller.
            if (applicationPool == "None")
            {
                applicationPool = RegisterNewApplicationPool(siteName);
            }
            else
            {
                Enable32BitAppForExistingPool(applicationPool);
            }

            List<string> localIPAddressList = Helper.GetLocalIPAddress();
            using (ServerManager serverManager = new ServerManager())
            {
                Site existingSite = serverManager.Sites[siteName];
                // All existing bindings are removed and committed first, so the bindings added
                // below replace the old set instead of adding to it.
                if (existingSite != null)
                {
                    while (existingSite.Bindings.Count > 0)
                    {
                        existingSite.Bindings.RemoveAt(0);
                    }
                    serverManager.CommitChanges();
                    existingSite.Stop();
                    existingSite.Start();
                }
            }

            // Each binding gets its own ServerManager and try block. A failure is logged and sets
            // BindingFailed, and the loop continues. The first binding creates the site when it
            // does not exist yet.
            foreach (SiteBinding bindingItem in siteBindings)
            {
                try
                {
                    using (ServerManager serverManager = new ServerManager())
                    {
                        Site existingSite = serverManager.Sites[siteName];
                        if (bindingItem.BindingType == "https")
                        {
                            if (bindingItem.BindingSSLCertificate == null)
                            {
                                Helper.ShowMessage(Resources.E005_CertificateNotEffect, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner, true);
                                // An https binding without a certificate is skipped after the
                                // message; the other bindings are still processed.
                                continue;
                            }
                            // Without a store name this is the LocalMachine personal ("My") store.
                            // store.Name passes that store to the binding so IIS can find the
                            // certificate by its hash.
                            X509Store store = new X509Store(StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite);
                            store.Add(bindingItem.BindingSSLCertificate.Value);
                            // only this machine's own name is kept as the host name; any other binds on all host names
                            string hostName = string.IsNullOrEmpty(bindingItem.BindingHostName) || localIPAddressList.Contains(bindingItem.BindingHostName)
                                || bindingItem.BindingHostName.Equals("localhost") || !bindingItem.BindingHostName.ToUpper().Equals(Environment.MachineName.ToUpper())
                                ? string.Empty : bindingItem.BindingHostName;
                            string bindingInfo = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, hostName);
                            byte[] certHash = bindingItem.BindingSSLCertificate.Value.GetCertHash();
                            if (existingSite == null)
                            {
                                existingSite = serverManager.Sites.Add(siteName, bindingInfo, pathPackage, certHash);
                            }
                            else
                            {
                                existingSite.Bindings.Add(bindingInfo, certHash, store.Name);
                            }
                            store.Close();

                            Microsoft.Web.Administration.ConfigurationSection sectionSecurityAccess = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", siteName);
                            // Example: sslRequire true with "SslNegotiateCert" gives
                            // "Ssl,SslNegotiateCert". sslRequire false with "SslRequireCert" drops
                            // the client flag and gives "None".
                            string sslFlags = sslRequire ? "Ssl" : "None";
                            if ((sslRequire && !string.IsNullOrEmpty(clientSslFlag)) || (!sslRequire && !string.IsNullOrEmpty(clientSslFlag) && !clientSslFlag.Equals("SslRequireCert")))
                            {
                                sslFlags = sslFlags + "," + clientSslFlag;
                            }
                            sectionSecurityAccess["sslFlags"] = sslFlags;
                        }
                        else
                        {
                            // Non-https bindings keep the host name as entered (null becomes
                            // empty), and BindingType supplies the protocol.
                            string bindingInfo = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, bindingItem.BindingHostName ?? string.Empty);
                            if (existingSite == null)
                            {
                                existingSite = serverManager.Sites.Add(siteName, bindingItem.BindingType, bindingInfo, pathPackage);
                            }
                            else
                            {
                                existingSite.Bindings.Add(bindingInfo, bindingItem.BindingType);
                            }
                        }
                        // Both the site defaults and its root application are set, so an existing
                        // site's root application moves to the chosen pool too.
                        existingSite.ApplicationDefaults.ApplicationPoolName = applicationPool;
                        existingSite.Applications[0].ApplicationPoolName = applicationPool;
                        serverManager.CommitChanges();

                        // After the commit the site waits one second and is then restarted, so it
                        // runs with the new binding and pool.
                        Thread.Sleep(1000);
                        existingSite.Stop();
                        existingSite.Start();
                    }
                }
                catch (Exception ex)
                {
                    BindingFailed = true;
                    _notifier.UpdateLogs(new Log("BindingSite() Error", LogType.Error, JsonConvert.SerializeObject(ex)), false);
                }
            }
            // The pool name can differ from the argument: when "None" was passed, it is the site
            // name.
            return applicationPool;
        }

        public OpenURLOnBrowserModel OpenURLOnBrowser(BindingList<SiteBinding> siteBindings, bool canOpenURL, bool isURLOpened)
        {
            OpenURLOnBrowserModel model = new OpenURLOnBrowserModel { CanOpenURL = canOpenURL, IsURLOpened = isURLOpened };
            try
            {
                if (canOpenURL && !isURLOpened && siteBindings != null && siteBindings.Count > 0)
                {
                    SiteBinding binding = siteBindings[0];
                    string hostName = binding.BindingHostName;
                    if (string.IsNullOrEmpty(hostName))
                    {
                        hostName = !string.IsNullOrEmpty(binding.BindingIPAddress) && !binding.BindingIPAddress.Equals("*") ? binding.BindingIPAddress : "localhost";
                    }
                    Process.Start(binding.BindingType + "://" + hostName + ":" + binding.BindingPort.ToString());
                    model.CanOpenURL = false;
                    model.IsURLOpened = true;
                }
            }
            catch
            {
            }
            return model;
        }

        private string RegisterNewApplicationPool(string applicationPoolName)
        {
            // Example: NDP subkeys v2.0.50727, v3.5, v4 and v4.0 parse to 0, 3.5, 4 and 4, so the
            // result is 4. The pool runtime then becomes "v4.0".
            double highestVersionOfFramework = GetHighestFWVersion();
            if (highestVersionOfFramework < 4d)
            {
                throw new Exception(Resources.I025_EQQFormMissDotNetVersion);
            }

            using (ServerManager serverManager = new ServerManager())
            {
                // An existing pool with this name is reused as it is, apart from the 32-bit flag
                // set below.
                if (serverManager.ApplicationPools[applicationPoolName] == null)
                {
                    ApplicationPool ap = serverManager.ApplicationPools.Add(applicationPoolName);
                    ap.ManagedRuntimeVersion = "v" + highestVersionOfFramework.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                    ap.Enable32BitAppOnWin64 = true;
                    serverManager.CommitChanges();
                }
            }
            Enable32BitAppForExistingPool(applicationPoolName);
            return applicationPoolName;
        }

        /// <summary>
        /// Highest .NET Framework version installed (registry NDP keys; the running CLR where the registry has none).
        /// </summary>
        private double GetHighestFWVersion()
        {
            using (RegistryKey installed = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP"))
            {
                // A missing NDP key or no "v" subkeys falls back to the running CLR, e.g. version
                // 4.0 gives 4 + 0/10 = 4.0. Subkey names that do not parse count as 0.
                string[] names = installed == null ? new string[0] : installed.GetSubKeyNames().Where(n => n.StartsWith("v")).ToArray();
                if (names.Length == 0)
                {
                    return Environment.Version.Major + Environment.Version.Minor / 10d;
                }
                return names.Select(n => double.TryParse(n.Substring(1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0d).Max();
            }
        }

        private void Enable32BitAppForExistingPool(string poolName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // An unknown pool name is ignored.
                ApplicationPool ap = serverManager.ApplicationPools[poolName];
                if (ap != null)
                {
                    ap.Enable32BitAppOnWin64 = true;
                    serverManager.CommitChanges();
                }
            }
        }

        public bool ValidateWebsiteInformation(string siteName, string pathWebSiteFolder, int bindingRowsCount, BindingList<SiteBinding> siteBindings)
        {
            // The checks run in order, and the first one that fails shows its message and returns
            // false.
            if (string.IsNullOrEmpty(siteName.Trim()))
            {
                Helper.ShowMessage(Resources.E008_SiteNameRequired, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner);
                return false;
            }
            // "Default Web Site" is refused whatever its letter case.
            if (siteName.Trim().ToUpper().Equals("DEFAULT WEB SITE"))
            {
                Helper.ShowMessage(Resources.E0017_InvalidWebsiteName, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner);
                return false;
            }
            if (string.IsNullOrEmpty(pathWebSiteFolder.Trim()))
            {
                Helper.ShowMessage(Resources.E006_InvalidDirectory, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner);
                return false;
            }
            if (bindingRowsCount == 0)
            {
                Helper.ShowMessage(Resources.E016_MissingBindingSite, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, Owner);
                return false;
            }

            // Each binding that conflicts with another IIS site is listed as address:port:host.
            // The user may still continue by answering Yes.
            List<string> lstPortUsed = siteBindings
                .Where(b => Helper.IsPortInUsed(b, siteName.Trim()))
                .Select(b => string.Format("{0}:{1}:{2}", b.BindingIPAddress, b.BindingPort, b.BindingHostName)).ToList();
            if (lstPortUsed.Count > 0 &&
                Helper.ShowMessage(string.Format(Resources.I027_EQQFormUsingInUsedPort, string.Join(", ", lstPortUsed)), Resources.Title_Common,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, Owner) == DialogResult.No)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Script folders
        /// <summary>
        /// Sub folders of the folder that hold .sql files to run.
        /// </summary>
        public List<string> GetAllSubFoldersInParentFolder(string path)
        {
            // Only first-level subfolders with at least one .sql file somewhere beneath them are
            // returned, by name and sorted.
            return new DirectoryInfo(path)
                .EnumerateDirectories()
                .Where(d => d.EnumerateFiles("*.sql", SearchOption.AllDirectories).Any())
                .Select(d => d.Name).OrderBy(n => n).ToList();
        }

        public bool IsContainFolder(string path)
        {
            return new DirectoryInfo(path).GetDirectories().Length > 0;
        }

        public string MakeValidScriptFolderPath(Constants.DBSystemName dbSystem, bool isBackupMode = false)
        {
            // Only SQL Server has a separate backup script folder; the flag is ignored for the
            // other systems.
            if (dbSystem == Constants.DBSystemName.MSSQL && isBackupMode)
            {
                return InstallPackagePath("SQLServerBackupScriptFolder");
            }
            return InstallPackagePath(SettingPrefix(dbSystem) + "ScriptFolder");
        }

        public string MakeValidUpgradeScriptFolderPath(Constants.DBSystemName dbSystem)
        {
            return InstallPackagePath(SettingPrefix(dbSystem) + "UpgradeScriptFolder");
        }

        public string MakeValidUninstallScriptFolderPath(Constants.DBSystemName dbSystem)
        {
            return InstallPackagePath(SettingPrefix(dbSystem) + "UninstallScriptFolder");
        }

        /// <summary>
        /// Is the upgrade folder ("...ToB&lt;build&gt;") for a newer build than the installed one?
        /// </summary>
        public bool IsNewerThanCurrentVersion(string folderVersion, int dbVersion)
        {
            // Example: "B100ToB105" with dbVersion 103 parses 105, so the result is true. Text
            // after the last "ToB" that is not a number gives 0, hence false for any non-negative
            // dbVersion.
            int.TryParse(folderVersion.Substring(folderVersion.LastIndexOf("ToB") + 3), out int folderVer);
            return folderVer > dbVersion;
        }

        private static string SettingPrefix(Constants.DBSystemName dbSystem)
        {
            // Turns a system into its appSettings key prefix, so MSSQL reads keys such as
            // "SQLServerScriptFolder" and PostgreSQL reads "PostgreSQLUpgradeScriptFolder".
            return dbSystem == Constants.DBSystemName.MSSQL ? "SQLServer" : dbSystem.ToString();
        }

        private static string InstallPackagePath(string settingKey)
        {
            // Folders sit under InstallPackage next to the executable. A missing appSettings key
            // yields null, and Path.Combine then throws.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting(settingKey));
        }
        #endregion

        #region Web folder
        public bool CopyFolder(string sourcePath, string destinationPath)
        {
            try
            {
                // Destination paths are formed by replacing the source path text, so sourcePath
                // must be spelled exactly as the enumerated paths begin. The whole tree of folders
                // is created before any file is copied.
                Directory.CreateDirectory(destinationPath);
                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));
                }
                foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                {
                    CopyFileWithRetries(newPath, newPath.Replace(sourcePath, destinationPath));
                }
                // IIS_IUSRS gets full control of the deployed folder and everything beneath it;
                // this is skipped on Unix.
                Helper.AddDirectorySecurity(destinationPath, "IIS_IUSRS", FileSystemRights.FullControl, AccessControlType.Allow);
                return true;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log("CopyFolder() Error", LogType.Error, JsonConvert.SerializeObject(ex)), false);
                // The error is logged and then rethrown, so this method either returns true or
                // throws.
                throw;
            }
        }

        private static void CopyFileWithRetries(string source, string destination)
        {
            const int maxRetries = 5;
            // Up to five attempts, 200 ms apart, and only for IOException. The fifth IOException,
            // or any other exception, reaches the caller.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.Copy(source, destination, true);
                    return;
                }
                catch (IOException) when (attempt < maxRetries)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Empty the deployed web folder before an upgrade, keeping its License folder.
        /// </summary>
        public void DeleteFolderBeforeUpgrade(string targetDir)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(targetDir);
                foreach (FileInfo file in di.GetFiles())
                {
                    // Attributes are cleared first so read-only files can be deleted; a file that
                    // still fails is logged and skipped.
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                    try { file.Delete(); } catch (Exception ex) { _notifier.UpdateLogs(new Log("Delete Error " + file.Name, LogType.Error, JsonConvert.SerializeObject(ex))); }
                }
                // The License folder is kept, matched case-insensitively after trimming; every
                // other subfolder is deleted recursively.
                foreach (DirectoryInfo subDir in di.GetDirectories().Where(d => !d.Name.Trim().Equals("License", StringComparison.OrdinalIgnoreCase)))
                {
                    DeleteDirectoryWithRetries(subDir);
                }
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log("DeleteFolderBeforeUpgrade() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
            }
        }

        private void DeleteDirectoryWithRetries(DirectoryInfo directory)
        {
            const int numDelDirRetries = 5;
            // Up to five attempts, one second apart; the last failure is logged and not thrown.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    directory.Delete(true);
                    return;
                }
                catch (Exception ex)
                {
                    if (attempt >= numDelDirRetries)
                    {
                        _notifier.UpdateLogs(new Log("Delete Error " + directory.Name, LogType.Error, JsonConvert.SerializeObject(ex)));
                        return;
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Point the deployed site's settings at the EQQControl folder and the chosen database type; returns the site's version.
        /// The web.config is edited as XML.
        /// </summary>
        public string ChangeControlFolderValueInAppConfigSection(string webFolder, ValraRiaModels models)
        {
            string webConfigPath = WebConfigPath(webFolder);
            XDocument config = XDocument.Load(webConfigPath);
            // The control folder comes from the model of the chosen database type, with SQL Server
            // used for any value that is not MySQL or PostgreSQL.
            Constants.DBSystemName dbType = (Constants.DBSystemName)models.cboDbTypeSelectedValue;
            string controlFolder = dbType == Constants.DBSystemName.MySQL ? models.mySQLModel.txtMySQLControlFolder
                : dbType == Constants.DBSystemName.PostgreSQL ? models.postgreModel.txtPostgreControlFolder
                : models.sQLServerModel.txtEQQControlFolder;
            // Example: "C:\Data\" becomes "C:/Data/EQQControl/Certificate".
            string controlFolderValue = controlFolder.Replace("\\", "/").TrimEnd('/') + "/EQQControl/Certificate";
            string latestInstalledVersion = null;

            XElement appSettings = config.Root.Element("appSettings");
            XElement controlFolderSetting = appSettings?.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == "EqqControlFolder");
            // In the appSettings layout only the folder is set and the version comes from
            // EQQVersion; the database type is not written in this layout.
            if (controlFolderSetting != null)
            {
                controlFolderSetting.SetAttributeValue("value", controlFolderValue);
                latestInstalledVersion = (string)appSettings.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == "EQQVersion")?.Attribute("value");
            }
            else
            {
                // In the applicationSettings layout the version comes from AppVersion, and
                // SystemDatabaseServerType is created when absent and set to the enum name.
                XElement settings = config.Root.Element("applicationSettings")?.Element("WelveRio.Properties.Settings");
                if (settings != null)
                {
                    XElement controlFolderElement = ApplicationSetting(settings, "EQQControlFolder");
                    if (controlFolderElement != null)
                    {
                        controlFolderElement.SetElementValue("value", controlFolderValue);
                    }
                    latestInstalledVersion = (string)ApplicationSetting(settings, "AppVersion")?.Element("value");
                    XElement dbTypeElement = ApplicationSetting(settings, "SystemDatabaseServerType");
                    if (dbTypeElement == null)
                    {
                        dbTypeElement = new XElement("setting", new XAttribute("name", "SystemDatabaseServerType"), new XAttribute("serializeAs", "String"));
                        settings.Add(dbTypeElement);
                    }
                    dbTypeElement.SetElementValue("value", dbType.ToString());
                }
            }
            // The file is saved even when neither layout was found; the result is then null.
            config.Save(webConfigPath);
            return latestInstalledVersion;
        }

        /// <summary>
        /// Add or replace a connection string in the deployed site's web.config (edited as XML).
        /// </summary>
        public void SetConnectionString(string webFolder, string name, string connectionString, string providerName)
        {
            string webConfigPath = WebConfigPath(webFolder);
            XDocument config = XDocument.Load(webConfigPath);
            XElement section = config.Root.Element("connectionStrings");
            if (section == null)
            {
                section = new XElement("connectionStrings");
                config.Root.Add(section);
            }
            // Every entry with this name is removed before one is added, so afterwards the name
            // occurs exactly once.
            section.Elements("add").Where(e => (string)e.Attribute("name") == name).Remove();
            section.Add(new XElement("add", new XAttribute("name", name), new XAttribute("connectionString", connectionString), new XAttribute("providerName", providerName)));
            config.Save(webConfigPath);
        }

        private static string WebConfigPath(string webFolder)
        {
            string webConfigPath = Path.Combine(webFolder, "Web.config");
            // "Web.config" is preferred. Otherwise the "web.config" path is returned even if it
            // does not exist, and XDocument.Load then throws in the caller.
            return File.Exists(webConfigPath) ? webConfigPath : Path.Combine(webFolder, "web.config");
        }

        private static XElement ApplicationSetting(XElement settings, string name)
        {
            return settings.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == name);
        }
        #endregion

        #region Logs and profiles
        /// <summary>
        /// Write the installation log to &lt;drive root&gt;/EQQInstallerLog once; returns true (a write error is ignored).
        /// </summary>
        public bool SaveLogsToFile(bool savedLog, List<Log> logs)
        {
            // An earlier save makes this call a no-op. True is returned even when writing fails,
            // so passing the result back as savedLog prevents a second file.
            if (savedLog)
            {
                return true;
            }
            try
            {
                // The folder is at the root of the drive the installer runs from. The file name
                // contains a timestamp with a 12-hour hour, so two runs within the same second
                // share one file.
                string strLogFolder = Path.Combine(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory), "EQQInstallerLog");
                string installationLogPath = Path.Combine(strLogFolder, string.Format("ValraRiaLog_{0}.txt", DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss")));
                Directory.CreateDirectory(strLogFolder);
                File.AppendAllText(installationLogPath, "\r\nStart installation at " + DateTime.Now.ToString());
                foreach (Log item in logs)
                {
                    // Each entry takes two lines, and an empty or null detail is written as
                    // "NULL".
                    File.AppendAllText(installationLogPath, string.Format("\r\n[{0}] {1}: {2} \r\nDetail: {3}", item.LogType.ToString(), item.CreatedDate, item.LogText, string.IsNullOrEmpty(item.LogDetail) ? "NULL" : item.LogDetail));
                }
                File.AppendAllText(installationLogPath, "\r\nEnd installation at " + DateTime.Now.ToString());
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Delete an installed profile from HKLM\Software\ValraRia.
        /// </summary>
        public void RemoveProfile(string profileName)
        {
            try
            {
                // The key is opened writable, which needs administrator rights on HKLM. A missing
                // Software\ValraRia key or profile does nothing, while a profile key with subkeys
                // makes DeleteSubKey throw, and that is logged.
                using (RegistryKey software = Registry.LocalMachine.OpenSubKey("Software\\ValraRia", true))
                {
                    software?.DeleteSubKey(profileName, false);
                }
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log("RemoveProfile() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
            }
        }
        #endregion
    }
}
