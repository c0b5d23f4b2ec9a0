/*
 * Maps one login record: which user, against which tQQDatabase, from which IP address and when.
 * DatabaseId is a non-nullable int, so every record must name a database.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQLoginHistory", Schema = "public")]
    public class tQQLoginHistory
    {
        [Key]
        public int Id { get; set; }
        public string UserId { get; set; }
        public int DatabaseId { get; set; }
        public string IPAddress { get; set; }
        public System.DateTime LoginDate { get; set; }
    
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
    }
}
