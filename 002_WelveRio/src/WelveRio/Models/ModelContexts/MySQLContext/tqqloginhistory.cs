/*
 * Records one login by a user against a database, with the IP address and LoginDate. Both foreign
 * keys are required: UserId is a string pointing to tqqaspnetuser, and DatabaseId is a
 * non-nullable int pointing to tqqdatabase.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqloginhistory")]
    public class tqqloginhistory
    {
        [Key]
        public int Id { get; set; }
        public string UserId { get; set; }
        public int DatabaseId { get; set; }
        public string IPAddress { get; set; }
        public System.DateTime LoginDate { get; set; }
    
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("UserId")]
        public virtual tqqaspnetuser tqqaspnetuser { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("DatabaseId")]
        public virtual tqqdatabase tqqdatabase { get; set; }
    }
}
