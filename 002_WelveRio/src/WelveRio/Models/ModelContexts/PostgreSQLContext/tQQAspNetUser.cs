/*
 * Maps a user account row that holds credential, lockout and confirmation state, plus an optional
 * link to one tQQDatabase through DatabaseId. Claims, logins, role links, login history and
 * security options point back to the user through UserId or AspNetUserId. The constructor gives
 * every child collection an empty set, so related rows can be gathered before the user is first
 * saved.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQAspNetUser", Schema = "public")]
    public class tQQAspNetUser
    {
        public tQQAspNetUser()
        {
            // All seven collections start empty rather than null, so a new user can take child
            // rows without a null check.
            this.tQQAspNetUserClaims = new HashSet<tQQAspNetUserClaim>();
            this.tQQAspNetUserLogins = new HashSet<tQQAspNetUserLogin>();
            this.tQQAspNetUserRoles = new HashSet<tQQAspNetUserRole>();
            this.tQQLoginHistories = new HashSet<tQQLoginHistory>();
            this.tQQSecurityOptions = new HashSet<tQQSecurityOption>();
            this.tQQUserDatabases = new HashSet<tQQUserDatabase>();
            this.tQQAuditLogs = new HashSet<tQQAuditLog>();
        }
    
        [Key]
        public string Id { get; set; }
        public string OwnName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        /// <summary>
        /// Nullable, so a user with no stored lockout end holds null rather than a date.
        /// </summary>
        public Nullable<System.DateTime> LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        public string UserName { get; set; }
        public string TokenEmailConfirmed { get; set; }
        /// <summary>
        /// Nullable foreign key for the tQQDatabase navigation below. When it is null, the user has
        /// no database and that navigation stays empty.
        /// </summary>
        public Nullable<int> DatabaseId { get; set; }
        /// <summary>
        /// Nullable bool, so null, false and true are three distinct stored states.
        /// </summary>
        public Nullable<bool> DefaultPassword { get; set; }
        public string OTPCode { get; set; }
        /// <summary>
        /// Stored apart from OTPCode, and nothing in this class keeps the two in step.
        /// </summary>
        public Nullable<System.DateTime> OTPCreatedDate { get; set; }
    
        public virtual ICollection<tQQAspNetUserClaim> tQQAspNetUserClaims { get; set; }
        public virtual ICollection<tQQAspNetUserLogin> tQQAspNetUserLogins { get; set; }
        public virtual ICollection<tQQAspNetUserRole> tQQAspNetUserRoles { get; set; }
        public virtual ICollection<tQQLoginHistory> tQQLoginHistories { get; set; }
        public virtual ICollection<tQQSecurityOption> tQQSecurityOptions { get; set; }
        public virtual ICollection<tQQUserDatabase> tQQUserDatabases { get; set; }
        public virtual ICollection<tQQAuditLog> tQQAuditLogs { get; set; }
        
        /// <summary>
        /// Ties the optional DatabaseId above to tQQDatabase, whose tQQAspNetUsers collection is
        /// the other side of this link.
        /// </summary>
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
    }
}
