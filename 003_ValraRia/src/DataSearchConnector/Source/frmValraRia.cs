/*
 * Part of an installer form: it checks website and SQL Server input, copies a website folder and
 * gives IIS_IUSRS access to it, and runs SQL script folders to create, upgrade, restore or
 * uninstall databases. Every script runner goes through the shared _da data-access object. In this
 * code, _da is assigned only by LoadAllDatabaseName, and only while it is still null, from the
 * server and admin credential fields. Upgrade and fresh install both end by picking a certificate
 * folder, creating users and certificates for the demo database and, outside demo mode, the
 * selected database, then calling UpdateUser. The demo checkbox turns the database combo box off,
 * and that Enabled state later decides which database name UpdateUser gets.
 */
using System;
using System.IO;
using MetroFramework.Forms;
using Newtonsoft.Json;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.IO.Compression;
using System.Security.AccessControl;
using ValraRia.Model;
using ValraRia.DataAccess;
using ValraRia.MySQLServer.DataAccess;
using ValraRia.Properties;

namespace ValraRia
{
    public partial class frmValraRia : MetroForm
    {
        #region "Validate"

        /// <summary>
        /// Checks the website fields in order and stops at the first failure, after showing its
        /// error. Each one is shown with this form as owner and returns false. Only the port check
        /// can be accepted by the user instead of blocking the install.
        /// </summary>
        bool ValidateWebsiteInformation()
        {
            if (string.IsNullOrEmpty(txtSiteName.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E008_SiteNameRequired, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // The comparison is case-insensitive after trimming, so "  default web site " is
            // rejected too.
            if (txtSiteName.Text.Trim().ToUpper().Equals("DEFAULT WEB SITE"))
            {
                Helper.ShowMessage(Resources.E0017_InvalidWebsiteName, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            if (string.IsNullOrEmpty(txtPathWebSiteFolder.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E006_InvalidDirectory, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            if (string.IsNullOrEmpty(txtPathWebSiteFolder.Text.Trim()) && !Directory.Exists(txtPathWebSiteFolder.Text))
            {
                Helper.ShowMessage(Resources.E010_FolderNotExisted, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // Checks the grid's row count, but the port check below walks the siteBindings
            // collection. The two are expected to describe the same bindings.
            if (gridBinding.Rows.Count == 0)
            {
                Helper.ShowMessage(Resources.E016_MissingBindingSite, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // Gathers every binding that Helper.IsPortInUsed reports as taken for this site name,
            // so one warning can list them all.
            List<string> lstPortUsed = new List<string>();
            foreach (var siteBinding in siteBindings)
            {
                bool isPortInUsed = Helper.IsPortInUsed(siteBinding, txtSiteName.Text.Trim());
                if (isPortInUsed)
                {
                    // Each entry is written as IP:port:host, for example "*:80:shop.local", and
                    // the entries are joined with ", " in the warning.
                    lstPortUsed.Add(string.Format("{0}:{1}:{2}", siteBinding.BindingIPAddress, siteBinding.BindingPort, siteBinding.BindingHostName));
                }
            }

            if (lstPortUsed.Count > 0)
            {
                // Answering Yes lets validation pass even though the ports are in use. Only No
                // makes it fail.
                if (Helper.ShowMessage(string.Format(ValraRia.Properties.Resources.I027_EQQFormUsingInUsedPort, string.Join(", ", lstPortUsed)), ValraRia.Properties.Resources.Title_Common,
                   MessageBoxButtons.YesNo, MessageBoxIcon.Warning, this) == DialogResult.No)
                    return false;
            }

            return true;
        }

        #endregion

        #region "Copy files"

        /// <summary>
        /// Copies the folder.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <returns></returns>
        private bool CopyFolder(string sourcePath, string destinationPath)
        {
            // Any failure is logged as serialized JSON and then thrown again, so callers see the
            // exception rather than a false return.
            try
            {
                if (!Directory.Exists(destinationPath))
                {
                    // The destination root is created first so the ACL step at the end has a
                    // directory to work on, even when the source is empty.
                    Directory.CreateDirectory(destinationPath);
                }
                //Now Create all of the directories

                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));

                //Copy all the files
                foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                {
                    // A failed copy is tried up to 5 more times right away, with no delay, so each
                    // file gets at most 6 attempts. If all of them fail, the exception from the
                    // first attempt is rethrown.
                    int maxRetries = 5;
                    try
                    {
                        // The target path comes from swapping the source prefix for the
                        // destination. For example, C:\src\bin\a.dll with destination D:\site
                        // becomes D:\site\bin\a.dll. Existing files are overwritten.
                        File.Copy(newPath, newPath.Replace(sourcePath, destinationPath), true);

                    }
                    catch (Exception)
                    {
                        int index = 0;
                        bool copied = false;
                        while (index < maxRetries)
                        {
                            index++;
                            try
                            {
                                File.Copy(newPath, newPath.Replace(sourcePath, destinationPath), true);
                                copied = true;
                                break;
                            }
                            catch
                            {

                            }
                        }
                        if (!copied)
                            throw;
                    }

                }

                // Permissions are set once on the destination root. The inherit flags carry the
                // rule down to files and subfolders.
                DirectoryInfo directory = new DirectoryInfo(destinationPath);
                DirectorySecurity directorySecurity = directory.GetAccessControl(AccessControlSections.Access);
                // The existing ACL is put into canonical order before the IIS_IUSRS rule is added
                // and written back.
                CanonicalizeDacl(directorySecurity);
                // Grants the IIS_IUSRS group full control, allowed, and inherited by both child
                // objects and child containers.
                var accessRule = new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);


                directorySecurity.AddAccessRule(accessRule);

                directory.SetAccessControl(directorySecurity);


                return true;
            }
            catch (Exception ex)
            {
                UpdateLogs(new Model.Log("CopyFolder() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
                throw ex;
            }

        }

        /// <summary>
        /// Sort the access control list (ACL) of the object so that the given ACL conforms to the rules for ACLs described in
        /// http://technet.microsoft.com/en-us/library/cc781716(v=ws.10).aspx .
        /// This is required in order for the object's ACL to be editable in Windows Explorer.
        /// </summary>
        /// <param name="objectSecurity"></param>
        public void CanonicalizeDacl(NativeObjectSecurity objectSecurity)
        {
            if (objectSecurity == null)
            {
                throw new ArgumentNullException("objectSecurity");
            }
            // An ACL that is already canonical is left as it is, and nothing is written back.
            if (objectSecurity.AreAccessRulesCanonical)
            {
                return;
            }

            // The requirements for canonicalization are:
            //
            // Explicit access-denied ACEs must appear before any explicit access-allowed ACEs. (ACEs inherited from a
            // parent object can appear anywhere in the list and do not affect the requirement for canonicalization.)
            //
            // All inherited ACEs must be stored after the explicitly set entries.
            //

            var sd = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
            // Plain ACEs and object ACEs go in separate lists, so plain entries come before object
            // entries within the denied group and within the allowed group.
            var accessAllowedExplicit = new List<CommonAce>();
            var accessAllowedObject = new List<CommonAce>();
            var accessDeniedExplicit = new List<CommonAce>();
            var accessDeniedObject = new List<CommonAce>();
            var inherited = new List<CommonAce>();
            foreach (CommonAce ace in sd.DiscretionaryAcl)
            {
                // An inherited ACE goes to the inherited list whatever its type, keeping its order
                // relative to other inherited ACEs.
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    inherited.Add(ace);
                    continue;
                }

                // Types other than the four below are not collected, so they would not be copied
                // into the rebuilt list.
                switch (ace.AceType)
                {
                    case AceType.AccessAllowed:
                        accessAllowedExplicit.Add(ace);
                        break;
                    case AceType.AccessAllowedObject:
                        accessAllowedObject.Add(ace);
                        break;
                    case AceType.AccessDenied:
                        accessDeniedExplicit.Add(ace);
                        break;
                    case AceType.AccessDeniedObject:
                        accessDeniedObject.Add(ace);
                        break;
                }
            }

            // Rebuild the ACL
            var aceIndex = 0;
            // The new ACL keeps the original revision and uses the original count as its capacity.
            var newDacl = new RawAcl(sd.DiscretionaryAcl.Revision, sd.DiscretionaryAcl.Count);

            // Add in the new ACE order: Explicit Denied, Object Denied, then Explicit Allowed, Object Allowed,
            // Followed by inherited ACEs, which are always last.
            accessDeniedExplicit.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            // Each ForEach moves aceIndex forward, so every group lands right after the one before
            // it.
            accessDeniedObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            accessAllowedExplicit.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            accessAllowedObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            inherited.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            // If any ACE was left out (a type with no case above), the counts differ and the
            // method returns without changing objectSecurity.
            if (aceIndex != sd.DiscretionaryAcl.Count)
            {
                return;
            }

            // Replace the ACL with the sorted list.
            sd.DiscretionaryAcl = newDacl;

            // Commit the reordered ACL
            objectSecurity.SetSecurityDescriptorSddlForm(sd.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }



        #endregion

        #region "Event btn"

        private void btnBrowseWebsiteFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            // The text box changes only when the dialog closes with OK. Cancel keeps the previous
            // path.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtPathWebSiteFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnReloadAppPool_Click(object sender, EventArgs e)
        {
            // Reloads the application pool choices by calling SetApplicationPool with "None".
            SetApplicationPool("None");
        }

        /// <summary>
        /// The isDatabaseStep argument is not read. The same checks run whatever value is passed.
        /// </summary>
        private bool ValidateDatabaseInformation(bool isDatabaseStep)
        {
            if (string.IsNullOrEmpty(txtSQLServer.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E002_InvalidSQLServer, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            if (string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E003_InvalidSQLServerAdminUser, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            if (string.IsNullOrEmpty(txtPasswordSQLServerAdmin.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E004_InvalidSQLServerAdminPassword, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // The EQQ login password must be given. It is then checked against
            // ValidateEQQLoginPassword's rules before the confirmation is compared.
            if (string.IsNullOrEmpty(txtPasswordEQQLogin.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E014_InvalidEQQLoginPassword, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            if (!string.IsNullOrEmpty(txtPasswordEQQLogin.Text.Trim()))
            {
                if (ValidateEQQLoginPassword())
                {
                    // The confirmation is compared exactly and without trimming, so a trailing
                    // space makes them differ.
                    if (!txtRepasswordEQQLogin.Text.Equals(txtPasswordEQQLogin.Text))
                    {
                        Helper.ShowMessage(Resources.E015_RePasswordNotMatched, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                        return false;
                    }
                }
                else
                {
                    Helper.ShowMessage(Resources.E0016_RuleEQQLoginPassword, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtEQQControlFolder.Text.Trim()))
            {
                Helper.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // A non-empty path must also exist on disk. Both failures show the same message.
            if (!new DirectoryInfo(txtEQQControlFolder.Text.Trim()).Exists)
            {
                Helper.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // In demo mode no database name is needed, because cbDemo_CheckedChanged disables and
            // clears the combo box.
            if (!cbDemo.Checked && string.IsNullOrEmpty(cbDatabaseName.Text))
            {
                Helper.ShowMessage(Resources.E012_InvalidDatabaseName, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            // A separate database server needs its location, because certificate paths are built
            // from it during install, upgrade and restore.
            if (cbSeparateDbServer.Checked && string.IsNullOrEmpty(txtSeparateDbLocation.Text))
            {
                Helper.ShowMessage(Resources.E026_InvalidSeparateDbServerLocation, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }

            return true;
        }

        #endregion

        #region "Load database"

        private void cbDatabaseName_Enter(object sender, EventArgs e)
        {
            LoadAllDatabaseName();
        }

        public void LoadAllDatabaseName()
        {
            // Shows a wait cursor while the list loads. It is reset only at the end of the method.
            Cursor.Current = Cursors.WaitCursor;
            UpdateLogs(new ValraRia.Model.Log("Loading database...", (string)null));
            string selectedDBName = string.Empty;
            // Remembers the current selection so it can be restored after the combo box is bound
            // to a new list.
            if (cbDatabaseName.SelectedIndex > -1)
            {
                selectedDBName = cbDatabaseName.SelectedValue.ToString();
            }

            string dataSource = txtSQLServer.Text;
            // Connects to master to list databases. The value 60 is passed on to
            // Helper.GetConnectionString.
            string dbName = @"master";
            string uid = txtSQLServerAdmin.Text;
            string pass = txtPasswordSQLServerAdmin.Text;
            string connectionString = Helper.GetConnectionString(dataSource, dbName, uid, pass, 60);
            // _da is built only once, so the connection string from the first call is kept for
            // later calls even if the server or credential fields change.
            if (_da == null)
            {
                _da = new SQLServerDataAccess(connectionString, this);
            }

            var dtAllDatabase = _da.GetDatabaseList();
            if (dtAllDatabase != null && dtAllDatabase.Rows.Count > 0)
            {
                // Uses the first column of each row as both the shown name and the value.
                List<Item> result = dtAllDatabase.AsEnumerable().Select(r => new Item
                {
                    Name = r[0].ToString(),
                    Value = r[0].ToString()
                }).ToList();

                // Sorts by name with string.CompareTo, which is culture-aware, for example
                // "Alpha", "beta", "Gamma".
                result.Sort((x, y) => x.Name.CompareTo(y.Name));

                cbDatabaseName.DataSource = result;
                cbDatabaseName.DisplayMember = "Name";
                cbDatabaseName.ValueMember = "Value";
                if (!string.IsNullOrEmpty(selectedDBName))
                {
                    // Restores the earlier choice. A name that no longer appears in the new list
                    // cannot be selected this way.
                    cbDatabaseName.SelectedValue = selectedDBName;
                }
            }
            else
            {
                // Clears the list when no rows come back, then warns the user.
                cbDatabaseName.DataSource = null;

                Helper.ShowMessage(Resources.I009_NoDatabaseFound, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Warning, this);
            }
            UpdateLogs(new ValraRia.Model.Log("Done loading database.", (string)null));
            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region "Upgrade database"

        /// <summary>
        /// Returns false at once, after showing the error, if anything throws. Otherwise it returns
        /// the combined result of the upgrade scripts only. Certificate creation, re-signing and
        /// UpdateUser do not change the return value.
        /// </summary>
        public bool ExecuteScriptsToUpgrade(List<string> list)
        {
            bool result = true;
            try
            {
                string certFolder = string.Empty;
                // Certificates come from the separate database location when that option is on,
                // otherwise from Databases\Certificate under the application folder.
                if (cbSeparateDbServer.Checked)
                {
                    certFolder = Path.Combine(txtSeparateDbLocation.Text, "Databases", "Certificate");
                }
                else
                {
                    certFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
                }

                // A build number of 0 or less skips every upgrade script, but certificates,
                // re-signing and UpdateUser below still run.
                int buildNumber = GetInstalledVersionBuildNumber(Constants.DBSystemName.MSSQL);
                if (buildNumber > 0)
                {
                    // For installed builds 63 or lower, the view is dropped first. Any error from
                    // that step is ignored.
                    if (buildNumber <= 63)
                    {
                        try
                        {
                            string scriptRemoveVWQQStylesAndCustomerOrders = "USE EQQuery \r\n                                                                " +
                                                                            @"IF EXISTS(select * FROM sys.views where name = 'vQQ_StylesAndCustomerOrders')
                                                                BEGIN
	                                                                DROP VIEW vQQ_StylesAndCustomerOrders
                                                                END";
                            _da.ExecuteScriptFile(scriptRemoveVWQQStylesAndCustomerOrders, true);
                        }
                        catch
                        {

                        }
                    }
                    foreach (string folder in list)
                    {
                        // Only version folders newer than the installed build are applied. Within
                        // each one, subfolders and then their .sql files are run in turn.
                        if (IsNewerThanCurrentVersion(folder, buildNumber))
                        {
                            string upgradeScriptFolderPath = MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MSSQL);

                            if (IsContainFolder(Path.Combine(upgradeScriptFolderPath, folder)))
                            {
                                List<string> subFolders = GetAllSubFoldersInParentFolder(Path.Combine(upgradeScriptFolderPath, folder));
                                foreach (string subFolder in subFolders)
                                {
                                    string[] files = Directory.GetFiles(Path.Combine(upgradeScriptFolderPath, folder, subFolder), "*.sql");

                                    foreach (string script in files)
                                    {
                                        string content = File.ReadAllText(script);
                                        // ExecuteScriptFile is called before the && with result,
                                        // so every script still runs after a failure. For example,
                                        // true then false then true ends as false.
                                        result = _da.ExecuteScriptFile(content, true) && result;
                                        // A script mentioning that procedure name means the
                                        // certificate was dropped, so the environment is rebuilt
                                        // from the certificate folder right after it.
                                        if (content.Contains("pQQEstablishEQQEnvironmentAfterDropCertificate"))
                                        {
                                            _da.SetUpEqqEnvironmentAfterDropCertificate(certFolder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //Tạo tất cả certificate, user, login
                if (cbDemo.Checked)
                {
                    // Demo mode creates user and certificate only on EQQDemo. Otherwise the
                    // selected database gets them too.
                    _da.CreateUserAndCertOnClientDb(certFolder, "EQQDemo");
                }
                else
                {
                    _da.CreateUserAndCertOnClientDb(certFolder, cbDatabaseName.Text);
                    _da.CreateUserAndCertOnClientDb(certFolder, "EQQDemo");
                }

                //Chạy lại script để signature lại tất cả store procedure sau khi upgrade
                string content3 = File.ReadAllText(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true) + "//2_EQQuery//3 Drop all signed signature and create again.sql");
                _da.ExecuteScriptFile(content3, true);
                // The combo box is disabled in demo mode, so UpdateUser then gets an empty
                // database name.
                _da.UpdateUser(txtSQLServer.Text, cbDatabaseName.Enabled ? cbDatabaseName.Text : string.Empty);
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }
            return result;
        }

        #endregion
        #region "Uninstall database"
        /// <summary>
        /// Runs every .sql file directly in path, in the order Directory.GetFiles returns them.
        /// Subfolders are not searched.
        /// </summary>
        public bool ExecuteScriptsToUninstall(string path)
        {
            bool result = true;
            try
            {
                string[] files = Directory.GetFiles(path, "*.sql");
                foreach (string file in files)
                {
                    string content = File.ReadAllText(file);

                    // Using &= keeps running the remaining files after a failure and returns false
                    // if any one failed.
                    result &= _da.ExecuteScriptFile(content, true);
                }
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }
            return result;
        }
        #endregion

        #region "Create fresh install database"
        public bool ExecuteScriptsToCreateDB(List<string> list, string dbName)
        {
            // Starts as false, so an empty list, or one where no folder name contains dbName,
            // returns false.
            bool result = false;
            try
            {
                // isFinished makes sure SetUpEqqEnvironment runs only once. failed sticks once any
                // step fails, so result stays false even if later scripts succeed.
                bool isFinished = false;
                bool failed = false;
                foreach (string folder in list)
                {
                    //Chỉ chạy script theo đúng database
                    if (folder.Contains(dbName))
                    {
                        string freshInstallScriptFolderPath = MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL);

                        if (IsContainFolder(Path.Combine(freshInstallScriptFolderPath, folder)))
                        {
                            List<string> subFolders = GetAllSubFoldersInParentFolder(Path.Combine(freshInstallScriptFolderPath, folder));
                            foreach (string subFolder in subFolders)
                            {

                                string[] files = Directory.GetFiles(Path.Combine(freshInstallScriptFolderPath, folder, subFolder), "*.sql");

                                foreach (string script in files)
                                {
                                    string content = File.ReadAllText(script);

                                    // Before the first script of that subfolder runs, the
                                    // environment setup is run once with parameters taken from the
                                    // folder.
                                    if (folder.Equals("1_EQQuery Environment Scripts") && subFolder.Equals("05ElmahStoredProcedures"))
                                    {
                                        if (!isFinished)
                                        {
                                            result = _da.SetUpEqqEnvironment(ParameterList(Path.Combine(freshInstallScriptFolderPath, folder)));
                                            failed = !result;
                                            isFinished = true;
                                        }
                                        // All scripts still run after a failure, but !failed keeps
                                        // result false. For example, ok, fail, ok ends as false.
                                        result = _da.ExecuteScriptFile(content, true) && !failed;
                                        failed = !result;
                                    }
                                    else
                                    {
                                        result = _da.ExecuteScriptFile(content, true) && !failed;
                                        failed = !result;
                                    }
                                }
                            }
                        }
                    }
                }
                //SetUpEqqEnvironment sẽ tạo mssql login để sử dụng => trường hợp overwirte db. Nên tạo lại user & login để dùng cho việc backup và upgrade
                {
                    // This step runs whatever the script result was, but only if IsExistEQQuery
                    // reports the database exists. It does not change the return value.
                    string certFolder = string.Empty;
                    if (cbSeparateDbServer.Checked)
                    {
                        certFolder = Path.Combine(txtSeparateDbLocation.Text, "Databases", "Certificate");
                    }
                    else
                    {
                        certFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
                    }
                    if (_da.IsExistEQQuery())
                    {
                        if (cbDemo.Checked)
                        {
                            _da.CreateUserAndCertOnClientDb(certFolder, "EQQDemo");
                        }
                        else
                        {
                            _da.CreateUserAndCertOnClientDb(certFolder, cbDatabaseName.Text);
                            _da.CreateUserAndCertOnClientDb(certFolder, "EQQDemo");
                        }
                        _da.UpdateUser(txtSQLServer.Text, cbDatabaseName.Enabled ? cbDatabaseName.Text : string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }
            return result;
        }
        #endregion

        #region "Restore database backup file"
        /// <summary>
        /// Runs only the folders that match dbName when dbName is "EQQDemo" or "EQQuery". Any other
        /// name runs every folder. Returns false as soon as a backup restore fails, or after
        /// showing any exception.
        /// </summary>
        public bool ExecuteScriptToRestoreDb(List<string> list, string dbName)
        {
            bool result = true;
            try
            {
                foreach (string folder in list)
                {
                    string scriptFolderPath = MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true);
                    if (dbName.Equals("EQQDemo") && !folder.Contains("EQQDemo"))
                        continue;

                    if (dbName.Equals("EQQuery") && !folder.Contains("EQQuery"))
                        continue;

                    // Files are sorted by the first number in their name, so "2_a.sql" comes
                    // before "10_b.sql". A name with no digits makes int.Parse throw, and the
                    // outer catch then returns false.
                    string[] files = Directory.GetFiles(Path.Combine(scriptFolderPath, folder), "*.sql").OrderBy(s => int.Parse(Regex.Match(new FileInfo(s).Name, @"\d+").Value)).ToArray();

                    foreach (string script in files)
                    {
                        string content = File.ReadAllText(script);

                        bool isScriptExecuted = false;

                        // A script naming that procedure is run first, and then the matching .bak
                        // files are restored from the versioned Backup folder.
                        if (content.Contains("pQQRestoreBackUpFile"))
                        {
                            isScriptExecuted = _da.ExecuteScriptFile(content, true);
                            string logModificationHistoryDbVolder = "v10";
                            if (!string.IsNullOrEmpty(_sqlServerVersion))
                            {
                                // Uses the first two characters of the version. "15.0.2000" gives
                                // "15", which parses and is compared with the 2016 value.
                                // "9.00.1399" gives "9.", which fails to parse, so only the string
                                // match applies.
                                string sqlServerMajorVersion = _sqlServerVersion.Substring(0, 2);
                                int sqlServerMajorVersionAsInt;
                                bool isParseToInt = int.TryParse(sqlServerMajorVersion, out sqlServerMajorVersionAsInt);
                                int sqlVersion2016MajorVersionAsInt = int.Parse(Constants.SQLArchitectureVersion.V2016);
                                if (sqlServerMajorVersion.Equals(Constants.SQLArchitectureVersion.V2016) || (isParseToInt && sqlServerMajorVersionAsInt >= sqlVersion2016MajorVersionAsInt))
                                {
                                    //If SQL version is 2016 or higher, use the another backup folder
                                    logModificationHistoryDbVolder = "v13";
                                }
                            }
                            string[] backFiles = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Backup", logModificationHistoryDbVolder), "*.bak");
                            foreach (string backupFile in backFiles)
                            {
                                // A backup is restored only when its file name contains the
                                // database name being restored. The first failed restore ends the
                                // method with false.
                                if (backupFile.ToLower().Contains(Constants.EQQueryDB.ToLower()) && dbName.Equals(Constants.EQQueryDB) && !_da.RestoreBackupFile(backupFile, dbName))
                                {
                                    return false;
                                }
                                else
                                    if (backupFile.ToLower().Contains(Constants.DemoDB.ToLower()) && dbName.Equals(Constants.DemoDB) && !_da.RestoreBackupFile(backupFile, dbName))
                                {
                                    return false;
                                }
                            }
                        }
                        else
                            if (dbName.Equals("EQQuery"))
                        {

                            isScriptExecuted = _da.ExecuteScriptFile(content, true);
                            if (content.Contains("pQQAlterEQQLoginPassword"))
                            {
                                _da.AlterEQQLoginPass(txtPasswordEQQLogin.Text);
                            }
                            if (content.Contains("pQQCreateCertificateAndUserOnClientDbSeparately"))
                            {
                                string certFolder = cbSeparateDbServer.Checked
                                    ? Path.Combine(txtSeparateDbLocation.Text, "Databases", "Certificate")
                                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
                                if (cbDemo.Checked)
                                {
                                    // result here takes the EQQDemo certificate outcome. A failure
                                    // on the selected database in the branch below does not change
                                    // result.
                                    result = _da.CreateUserAndCertOnClientDb(certFolder, "EQQDemo");
                                }
                                else
                                {
                                    _da.CreateUserAndCertOnClientDb(certFolder, cbDatabaseName.Text);
                                    result = _da.CreateUserAndCertOnClientDb(certFolder, "EQQDemo");
                                }

                            }
                            if (content.Contains("pQQUpdatetQQControl"))
                            {
                                string sqlObjectPath = txtEQQControlFolder.Text;
                                // For example, D:\Ctl becomes D:\Ctl\EQQControl\SavedSQLObjects.
                                sqlObjectPath = Path.Combine(sqlObjectPath, "EQQControl", "SavedSQLObjects");
                                _da.UpdatetQQControl(txtSQLServer.Text, sqlObjectPath, "dbo");
                            }
                        }
                        // Scripts not run above, such as non-restore scripts for EQQDemo, or ones
                        // whose run returned false, are run here once more. Its return value is
                        // not used, and any exception goes to the outer catch.
                        if (!isScriptExecuted)
                        {
                            try
                            {
                                _da.ExecuteScriptFile(content, true);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                }
                //cấp lại quyên sau khi cleanup mssql user
                if (dbName.Equals("EQQuery"))
                {
                    // Permissions are granted again after the restore, only for EQQuery. The
                    // database name is empty in demo mode.
                    _da.UpdateUser(txtSQLServer.Text, cbDatabaseName.Enabled ? cbDatabaseName.Text : string.Empty);
                }

            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                return false;
            }
            return result;
        }
        #endregion

        #region "Browse folder"

        private void btnBrowseEQQControl_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtEQQControlFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnMySQLControlFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtMySQLControlFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }

        #endregion

        /// <summary>
        /// Clicking and entering the combo box both reload the list from the server, using the same
        /// LoadAllDatabaseName.
        /// </summary>
        private void cbDatabaseName_Click(object sender, EventArgs e)
        {
            LoadAllDatabaseName();
        }

        private void cbDemo_CheckedChanged(object sender, EventArgs e)
        {
            if (cbDemo.Checked)
            {
                cbDatabaseName.Enabled = false;
                // Clearing the selection leaves no database name, which
                // ValidateDatabaseInformation accepts in demo mode and UpdateUser receives as
                // empty.
                cbDatabaseName.SelectedIndex = -1;
            }
            else
                cbDatabaseName.Enabled = true;
        }

        /// <summary>
        /// Runs on every keystroke. Because of short-circuiting, CheckSQLServerConnection is only
        /// tried after the server, admin user and EQQ login password fields are all non-empty.
        /// </summary>
        private void txtSQLServer_TextChanged(object sender, EventArgs e)
        {
            txtSQLServer.Select(0, 0);
            if (!string.IsNullOrEmpty(txtSQLServer.Text.Trim()) && !string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()) && !string.IsNullOrEmpty(txtPasswordEQQLogin.Text.Trim()) && CheckSQLServerConnection(true) && !cbDemo.Checked)
            {
                LoadAllDatabaseName();
            }
        }

        private void txtSQLServerAdmin_Leave(object sender, EventArgs e)
        {
            txtSQLServerAdmin.Select(0, 0);
            if (!string.IsNullOrEmpty(txtSQLServer.Text.Trim()) && !string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()) && !string.IsNullOrEmpty(txtPasswordEQQLogin.Text.Trim()) && CheckSQLServerConnection(true) && !cbDemo.Checked)
            {
                LoadAllDatabaseName();
            }
        }

        private void txtPasswordSQLServerAdmin_Leave(object sender, EventArgs e)
        {
            // Unlike the other two handlers, this one does not need the EQQ login password before
            // checking the connection and reloading.
            if (!string.IsNullOrEmpty(txtSQLServer.Text.Trim()) && !string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()) && CheckSQLServerConnection(true) && !cbDemo.Checked)
            {
                LoadAllDatabaseName();
            }
        }
    }
}
