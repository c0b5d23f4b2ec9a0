/*
 * Maps one audit log row: who acted (UserId, SessionId, IPAddress, UserAgent), which Action was
 * taken on which EntityType and EntityId, with optional Details and DatabaseId. The annotations
 * set the table name, the length caps and the required fields for the entity mapping.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqauditlog")]
    public class tqqauditlog
    {
        [Key]
        public long AuditId { get; set; }

        [StringLength(128)]
        public string UserId { get; set; }

        [Required]
        [StringLength(100)]
        public string Action { get; set; }

        [Required]
        [StringLength(50)]
        public string EntityType { get; set; }

        [StringLength(1000)]
        public string EntityId { get; set; }

        public string Details { get; set; }

        [StringLength(45)]
        public string IPAddress { get; set; }

        [StringLength(500)]
        public string UserAgent { get; set; }

        public Nullable<int> DatabaseId { get; set; }

        /// <summary>
        /// Computed means the database supplies Timestamp. A value set in code is not written on
        /// insert or update, and the stored value is read back after saving.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime Timestamp { get; set; }

        [StringLength(128)]
        public string SessionId { get; set; }

        // Navigation properties
        public virtual tqqaspnetuser tqqaspnetuser { get; set; }
        public virtual tqqdatabase tqqdatabase { get; set; }
    }
}
