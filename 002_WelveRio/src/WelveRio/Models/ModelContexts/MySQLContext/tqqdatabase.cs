/*
 * Describes one target database by server instance, database name and schema, with an IsActive
 * flag. It is the principal end for users, login history, tables, user-database links, query
 * types, per-database query types and audit logs, each reached through a collection navigation.
 * tqqaspnetuser links to it through a nullable DatabaseId, while tqqloginhistory requires one.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqdatabase")]
    public class tqqdatabase
    {
        public tqqdatabase()
        {
            // The constructor gives six of the collections an empty HashSet so a new instance can
            // take child rows directly.
            this.tqqaspnetusers = new HashSet<tqqaspnetuser>();
            this.tqqloginhistories = new HashSet<tqqloginhistory>();
            this.tqqtables = new HashSet<tqqtable>();
            this.tqquserdatabases = new HashSet<tqquserdatabase>();
            this.tqqtypequeries = new HashSet<tqqtypequery>();
            this.tqqauditlogs = new HashSet<tqqauditlog>();
        }
    
        [Key]
        public int DatabaseId { get; set; }
        public string ServerInstance { get; set; }
        public string Database { get; set; }
        public string Schema { get; set; }
        public bool IsActive { get; set; }
    
        public virtual ICollection<tqqaspnetuser> tqqaspnetusers { get; set; }
    
        public virtual ICollection<tqqloginhistory> tqqloginhistories { get; set; }

        public virtual ICollection<tqqtable> tqqtables { get; set; }

        public virtual ICollection<tqquserdatabase> tqquserdatabases { get; set; }

        public virtual ICollection<tqqtypequery> tqqtypequeries { get; set; }
        public virtual ICollection<tqqtypequerybydatabase> tqqtypequerybydatabases { get; set; }
        public virtual ICollection<tqqauditlog> tqqauditlogs { get; set; }
    }
}
