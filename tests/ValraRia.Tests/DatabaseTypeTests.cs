/*
 * Builds a fresh installer form and checks that its database type list shows SQL Server, MySQL and
 * PostgreSQL in that order, with SQL Server selected at the start.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValraRia.Model;
using Xunit;

namespace ValraRia.Tests
{
    public class DatabaseTypeTests
    {
        [Fact]
        public void InstallerFormOffersTheThreeDatabaseTypesAndStartsOnSqlServer()
        {
            // the IIS stand-in keeps its state in this file
            string iisState = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // This is set before the form is constructed, so the form's IIS state goes to a
            // per-test file that the finally block deletes.
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_FILE", iisState);

            try
            {
                using (var form = new frmValraRia())
                {
                    var dbTypes = (ComboBox)form.Controls.Find("cboDbType", true).Single();

                    // GetItemText gives each item's display text, so the assertion checks what the
                    // user sees rather than the model objects.
                    var names = dbTypes.Items.Cast<DbTypeItemModel>().Select(i => dbTypes.GetItemText(i)).ToArray();
                    Assert.Equal(new[] { "SQL Server", "MySQL", "PostgreSQL" }, names);
                    Assert.Equal(Constants.DBSystemName.MSSQL, dbTypes.SelectedValue);
                }
            }
            finally
            {
                File.Delete(iisState);
            }
        }
    }
}
