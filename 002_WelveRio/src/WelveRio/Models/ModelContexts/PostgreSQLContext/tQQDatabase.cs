/*
 * Maps a target database entry: server instance, database name, schema and an IsActive switch.
 * Users refer to it through the nullable tQQAspNetUser.DatabaseId. Login history refers to it
 * through tQQLoginHistory.DatabaseId, which is required. The remaining collections list rows from
 * other tables that also point here.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQDatabase", Schema = "public")]
    public class tQQDatabase
    {
        /// <summary>
        /// Each of the seven collections starts as an empty set, so child rows can be added to a
        /// new instance before it has a key.
        /// </summary>
        public tQQDatabase()
        {
            this.tQQAspNetUsers = new HashSet<tQQAspNetUser>();
            this.tQQLoginHistories = new HashSet<tQQLoginHistory>();
            this.tQQTables = new HashSet<tQQTable>();
            this.tQQUserDatabases = new HashSet<tQQUserDatabase>();
            this.tQQTypeQueries = new HashSet<tQQTypeQuery>();
            this.tQQTypeQueryByDatabases = new HashSet<tQQTypeQueryByDatabase>();
            this.tQQAuditLogs = new HashSet<tQQAuditLog>();
        }
    
        [Key]
        public int DatabaseId { get; set; }
        public string ServerInstance { get; set; }
        public string Database { get; set; }
        /// <summary>
        /// This Schema is a plain data column. It is separate from the Schema argument in the Table
        /// attribute above.
        /// </summary>
        public string Schema { get; set; }
        public bool IsActive { get; set; }
    
        public virtual ICollection<tQQAspNetUser> tQQAspNetUsers { get; set; }
        public virtual ICollection<tQQLoginHistory> tQQLoginHistories { get; set; }
        public virtual ICollection<tQQTable> tQQTables { get; set; }
        public virtual ICollection<tQQUserDatabase> tQQUserDatabases { get; set; }
        public virtual ICollection<tQQTypeQuery> tQQTypeQueries { get; set; }
        public virtual ICollection<tQQTypeQueryByDatabase> tQQTypeQueryByDatabases { get; set; }
        public virtual ICollection<tQQAuditLog> tQQAuditLogs { get; set; }
    }
}
