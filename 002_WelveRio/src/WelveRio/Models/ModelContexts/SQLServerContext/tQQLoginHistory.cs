/*
 * Maps one login record in dbo.tQQLoginHistory: the user, the database, the client IP address and
 * the login time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQLoginHistory", Schema = "dbo")]
    public partial class tQQLoginHistory
    {
        [Key]
        public int Id { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Not nullable, unlike tQQAspNetUser.DatabaseId, so each record must name a database.
        /// </summary>
        public int DatabaseId { get; set; }
        public string IPAddress { get; set; }
        public DateTime LoginDate { get; set; }

        //navigation properties
        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }

        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
    }
}
