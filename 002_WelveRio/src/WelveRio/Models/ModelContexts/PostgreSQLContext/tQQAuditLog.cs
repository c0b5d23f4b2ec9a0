/*
 * Maps one row of public.tQQAuditLog, recording who performed an action on which entity, from
 * which address and session, and when. The database fills AuditId and Timestamp, so code that adds
 * an entry sets the other columns and reads those two back after saving. UserId and DatabaseId are
 * optional keys behind the two navigation properties, so an entry can exist with neither a user
 * nor a database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQAuditLog", Schema = "public")]
    public partial class tQQAuditLog
    {
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AuditId { get; set; }

        [StringLength(128)]
        public string UserId { get; set; }

        [Required, StringLength(100)]
        public string Action { get; set; }

        [Required, StringLength(50)]
        public string EntityType { get; set; }

        [StringLength(50)]
        public string EntityId { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// 45 characters fits the longest textual IPv6 address, including the IPv4-mapped form.
        /// </summary>
        [StringLength(45)]
        public string IPAddress { get; set; }

        [StringLength(500)]
        public string UserAgent { get; set; }

        public int? DatabaseId { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime Timestamp { get; set; }

        [StringLength(128)]
        public string SessionId { get; set; }

        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
    }
}
