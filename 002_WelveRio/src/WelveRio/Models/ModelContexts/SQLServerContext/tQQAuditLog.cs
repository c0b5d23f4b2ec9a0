/*
 * Maps one audit entry in dbo.tQQAuditLog: who acted, which action on which entity type and id,
 * free-text details, client address, user agent, session and an optional database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQAuditLog", Schema = "dbo")]
    public partial class tQQAuditLog
    {
        [Key]
        public long AuditId { get; set; }

        [StringLength(128)]
        public string UserId { get; set; }

        /// <summary>
        /// Required rejects null and, by default, empty text; Action and EntityType are the only
        /// mandatory strings here.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string Action { get; set; }

        [Required]
        [StringLength(50)]
        public string EntityType { get; set; }

        [StringLength(1000)]
        public string EntityId { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// Forty-five characters fit the longest textual IPv6 form.
        /// </summary>
        [StringLength(45)]
        public string IPAddress { get; set; }

        [StringLength(500)]
        public string UserAgent { get; set; }

        public int? DatabaseId { get; set; }

        /// <summary>
        /// Marked as computed by the database, so the mapping treats it as read-only and a value
        /// set in code is not saved; datetime2 holds the full DateTime range.
        /// </summary>
        [Column(TypeName = "datetime2")]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime Timestamp { get; set; }

        [StringLength(128)]
        public string SessionId { get; set; }

        //relationship with tQQAspNetUser table
        //this table only for activity log
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
        public virtual tQQDatabase tQQDatabase { get; set; }       
    }
}
