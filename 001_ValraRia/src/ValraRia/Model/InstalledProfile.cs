/*
 * Records the settings of one installed profile: server, admin user, database, site, control
 * folder, install date and version, and where a separate database server lives. The two passwords
 * have no plain storage: each plain property encrypts on set and decrypts on get through Helper,
 * and only the Encrypted properties hold a value.
 */
namespace ValraRia.Model
{
    public class InstalledProfile
    {
        public string UniqueProfileName { get; set; }
        public string ServerHostName { set; get; }
        public int Port { set; get; }
        public string ServerAdminUser { set; get; }
        /// <summary>
        /// Each read calls Helper.Decrypt afresh, so it always reflects the current
        /// ServerAdminUserPwdEncrypted.
        /// </summary>
        public string ServerAdminUserPwd
        {
            set { ServerAdminUserPwdEncrypted = Helper.Encrypt(value); }
            get { return Helper.Decrypt(ServerAdminUserPwdEncrypted);  }
        }
        /// <summary>
        /// Its public setter lets an already encrypted value be restored directly, without passing
        /// through Encrypt again.
        /// </summary>
        public string ServerAdminUserPwdEncrypted { set; get; }
        public string DatabaseName { set; get; }
        public bool DemoOnly { set; get; }
        public string LocationEQQControlFolder { set; get; }
        public string SiteName { set; get; }
        public string InstalledDate { set; get; }
        public string AppVersion { set; get; }
        public bool IsSetupDBStandard { set; get; }
        /// <summary>
        /// Same pattern as ServerAdminUserPwd, backed by EQQLoginPwdEncrypted.
        /// </summary>
        public string EQQLoginPwd
        {
            set { EQQLoginPwdEncrypted = Helper.Encrypt(value); }
            get { return Helper.Decrypt(EQQLoginPwdEncrypted); }
        }
        public string EQQLoginPwdEncrypted { set; get; }
        public Constants.DBSystemName SystemDatabaseType { set; get; }
		public bool SeparateDbServer { set; get; }
		public string SeparateDbServerLocation { set; get; }

	}
}
