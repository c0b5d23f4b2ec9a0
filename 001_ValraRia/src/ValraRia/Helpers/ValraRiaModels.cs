/*
 * Plain property bags that carry installer form state between the window and the helper classes,
 * with no logic of their own. The top-level model groups site bindings, installed profiles, a
 * reference to the main form, site and pool settings and the chosen database type. It also holds
 * one sub-model for each engine: SQL Server, MySQL and PostgreSQL. ValraRiaMySQL reads the MySQL
 * sub-model for connection strings, validation and client data setup.
 */
using System.ComponentModel;
using System.Dynamic;
using ValraRia.Model;

namespace ValraRia.Helpers
{
    public class ValraRiaModels
    {
        public BindingList<SiteBinding> siteBindings { get; set; }
        public BindingList<InstalledProfile> installedProfiles { get; set; }
        public frmValraRia frmValraRia { get; set; }
        public int tabEQQSelectedIndex { get; set; }
        public int gridBindingRowsCount { get; set; }
        public string txtSiteName { get; set; }
        public string txtPathWebSiteFolder { get; set; }
        public string cbApplicationPool { get; set; }
        /// <summary>
        /// Typed as object, so readers must cast it to whatever value the database-type selector
        /// supplies.
        /// </summary>
        public object cboDbTypeSelectedValue { get; set; }

        public ValraRiaSQLServerModel sQLServerModel { get; set; }
        public ValraRiaMySQLModel mySQLModel { get; set; }
        public ValraRiaPostgreModel postgreModel { get; set; }
    }

    public class ValraRiaSQLServerModel
    {
        //Window back-end properties
        public string txtSQLServer { get; set; }
        public string txtSQLServerAdmin { get; set; }
        public string txtPasswordSQLServerAdmin { get; set; }
        public bool cbSeparateDbServerChecked { get; set; }
        public bool cbDemoChecked { get; set; }
        public bool cbDatabaseNameEnabled { get; set; }
        public string cbDatabaseName { get; set; }
        public string txtPasswordEQQLogin { get; set; }
        public string txtRepasswordEQQLogin { get; set; }
        public string txtEQQControlFolder { get; set; }
        public string txtSeparateDbLocation { get; set; }
        public bool rbSQLServerNewChecked { get; set; }
        public bool rbUseStdBkpChecked { get; set; }
    }

    public class ValraRiaMySQLModel
    {
        //Window back-end properties
        public string txtMySQLHostName { get; set; }
        /// <summary>
        /// Kept as text and passed unchanged into connection strings and the "host:port" server
        /// name; validation only rejects blank values, not non-numeric ones.
        /// </summary>
        public string txtMySQLPort { get; set; }
        public string txtMySQLUserName { get; set; }
        public string txtMySQLPass { get; set; }
        public string txtMySQLEQQLoginPass { get; set; }
        /// <summary>
        /// Must equal txtMySQLEQQLoginPass exactly, without trimming, for validation to pass.
        /// </summary>
        public string txtMySQLEQQLoginConfirmPass { get; set; }
        public string txtMySQLControlFolder { get; set; }
        /// <summary>
        /// If this is blank and demo is unchecked, validation fails; if it is blank, client data
        /// setup falls back to EQQDemo.
        /// </summary>
        public string cbbMySQLDatabase { get; set; }
        public bool cbDemoChecked { get; set; }

    }

    public class ValraRiaPostgreModel
    {
        //Window back-end properties
        public string txtPostgreServer { get; set; }
        public string txtPostgrePort { get; set; }
        public string txtPostgreUser { get; set; }
        public string txtPostgrePassword { get; set; }
        public string txtPostgreEQQLoginPass { get; set; }
        public string txtPostgreEQQLoginConfirmPass { get; set; }
        public string txtPostgreControlFolder { get; set; }
        public bool cbDemoChecked { get; set; }
        public string cbbPostgreSQLDatabase { get; set; }
        public bool cbPostgreSQLDemoOnlyChecked { get; set; }
    }
}
