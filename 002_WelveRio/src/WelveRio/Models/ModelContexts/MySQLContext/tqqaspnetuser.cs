/*
 * Maps a user account row. It holds identity fields such as the password hash, security stamp,
 * lockout and two-factor flags, plus an OTP code and its creation time. The constructor gives
 * every collection navigation an empty HashSet, so claims, logins, user roles, login history,
 * security options, user databases and audit logs can be added to a new user directly. DatabaseId
 * is nullable, so a user may have no linked tqqdatabase.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqaspnetusers")]
    public class tqqaspnetuser
    {
        public tqqaspnetuser()
        {
            this.tqqaspnetuserclaims = new HashSet<tqqaspnetuserclaim>();
            this.tqqaspnetuserlogins = new HashSet<tqqaspnetuserlogin>();
            this.tqqaspnetuserroles = new HashSet<tqqaspnetuserrole>();
            this.tqqloginhistories = new HashSet<tqqloginhistory>();
            this.tqqsecurityoptions = new HashSet<tqqsecurityoption>();
            this.tqquserdatabases = new HashSet<tqquserdatabase>();
            this.tqqauditlogs = new HashSet<tqqauditlog>();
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
        /// Nullable, so null means no lockout end time is stored.
        /// </summary>
        public Nullable<System.DateTime> LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        public string UserName { get; set; }
        public string TokenEmailConfirmed { get; set; }
        /// <summary>
        /// Nullable foreign key for the tqqdatabase navigation below; null leaves the user without
        /// a linked database.
        /// </summary>
        public Nullable<int> DatabaseId { get; set; }
        public Nullable<bool> DefaultPassword { get; set; }
        public string OTPCode { get; set; }
        /// <summary>
        /// Nullable timestamp kept next to OTPCode; this class neither compares nor expires it.
        /// </summary>
        public Nullable<System.DateTime> OTPCreatedDate { get; set; }
    
        public virtual ICollection<tqqaspnetuserclaim> tqqaspnetuserclaims { get; set; }
    
        public virtual ICollection<tqqaspnetuserlogin> tqqaspnetuserlogins { get; set; }
    
        public virtual ICollection<tqqaspnetuserrole> tqqaspnetuserroles { get; set; }
    
        public virtual ICollection<tqqloginhistory> tqqloginhistories { get; set; }
    
        public virtual ICollection<tqqsecurityoption> tqqsecurityoptions { get; set; }
    
        /// <summary>
        /// Points the navigation at DatabaseId instead of a convention-named column.
        /// </summary>
        [ForeignKey("DatabaseId")]
        public virtual tqqdatabase tqqdatabase { get; set; }
    
        public virtual ICollection<tqquserdatabase> tqquserdatabases { get; set; }
    
        public virtual ICollection<tqqauditlog> tqqauditlogs { get; set; }
    }
}
