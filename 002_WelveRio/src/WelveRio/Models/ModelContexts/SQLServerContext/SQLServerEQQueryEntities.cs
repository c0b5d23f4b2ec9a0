/*
 * Maps a set of entity classes onto SQL Server tables in the dbo schema through the Entity
 * Framework fluent API, and exposes each mapped type as a queryable set on one context. The
 * constructor chosen decides where the connection comes from: a named entry in configuration, or a
 * caller-supplied connection that the context then owns. OnModelCreating fixes the table name and
 * key for every configured entity and pairs each navigation property with its inverse and foreign
 * key column. Every relationship configured here has cascade delete turned off, so dependent rows
 * must be deleted or re-pointed before their parent row can be deleted.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    /// <summary>
    /// Unit of work over the query-builder and account tables; one instance tracks the entities
    /// loaded through it until it is disposed.
    /// </summary>
    public class SQLServerEQQueryEntities : DbContext
    {    
        /// <summary>
        /// The string is resolved by Entity Framework as a configuration connection-string name
        /// first and, if no entry of that name exists, as a database name by convention.
        /// </summary>
        public SQLServerEQQueryEntities()
            : base("SQLServerEQQueryEntities")
        {
        }

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes the connection; callers must not reuse it afterwards.
        /// </summary>
        public SQLServerEQQueryEntities(System.Data.Common.DbConnection connection) : base(connection, true) { }
    
        /// <summary>
        /// Entity Framework builds the model once per context type in the application domain and
        /// caches it, so this runs on first use rather than on every new instance; mapping changes
        /// here take effect only after a restart.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base call runs before these mappings so that nothing it adds can override the
            // explicit configuration below.
            base.OnModelCreating(modelBuilder);
            // Relationships are configured from both ends throughout, for example role to
            // user-role here and again from the user-role side further down; both ends must name
            // the same navigation pair and foreign key, or model building fails with a conflict.
            modelBuilder.Entity<tQQAspNetRole>().ToTable("tQQAspNetRoles", "dbo");
            modelBuilder.Entity<tQQAspNetRole>().HasKey(c => c.Id);
            // WillCascadeOnDelete(false) means deleting a role that still has user-role rows fails
            // with a foreign-key error until those rows are deleted first.
            modelBuilder.Entity<tQQAspNetRole>().HasMany(v => v.tQQAspNetUserRoles).WithRequired(v => v.tQQAspNetRole).HasForeignKey(c => c.RoleId).WillCascadeOnDelete(false);
            // Required on both sides makes tQQAspNetRole the principal of a one-to-one link; the
            // template's key is also its foreign key, so a template row carries the same key value
            // as its role.
            modelBuilder.Entity<tQQAspNetRole>().HasRequired(v => v.tQQAspNetUserRoleTemplate).WithRequiredPrincipal(v => v.tQQAspNetRole).WillCascadeOnDelete(false);
            // User is the principal of the most relationships in the model, so a user row can be
            // deleted only once its claims, logins, roles, login history, security options and
            // database assignments are gone.
            modelBuilder.Entity<tQQAspNetUser>().ToTable("tQQAspNetUsers", "dbo");
            modelBuilder.Entity<tQQAspNetUser>().HasKey(c => c.Id);
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQAspNetUserClaims).WithRequired(v => v.tQQAspNetUser).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQAspNetUserLogins).WithRequired(v => v.tQQAspNetUser).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQAspNetUserRoles).WithRequired(v => v.tQQAspNetUser).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQLoginHistories).WithRequired(v => v.tQQAspNetUser).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            // The foreign key column on security options is AspNetUserId rather than UserId, so it
            // is named explicitly here.
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQSecurityOptions).WithRequired(v => v.tQQAspNetUser).HasForeignKey(c => c.AspNetUserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQUserDatabases).WithRequired(v => v.tQQAspNetUser).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            // Optional means DatabaseId on the user may be null; a user can exist with no database
            // selected.
            modelBuilder.Entity<tQQAspNetUser>().HasOptional(c => c.tQQDatabase).WithMany(c => c.tQQAspNetUsers).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            // Audit entries point to a user optionally, so they can be written with a null UserId.
            modelBuilder.Entity<tQQAspNetUser>().HasMany(v => v.tQQAuditLogs).WithOptional(v => v.tQQAspNetUser).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUserClaim>().ToTable("tQQAspNetUserClaims", "dbo");
            modelBuilder.Entity<tQQAspNetUserClaim>().HasKey(c => c.Id);
            modelBuilder.Entity<tQQAspNetUserClaim>().HasRequired(c => c.tQQAspNetUser).WithMany(c => c.tQQAspNetUserClaims).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUserLogin>().ToTable("tQQAspNetUserLogins", "dbo");
            // The key combines three columns, so the same provider key may appear for different
            // users, and one user may hold several logins as long as the provider and key pair
            // differs.
            modelBuilder.Entity<tQQAspNetUserLogin>().HasKey(c => new {c.LoginProvider, c.ProviderKey, c.UserId});
            // With a composite key the key order follows the anonymous type in HasKey, so Find on
            // this set takes LoginProvider, ProviderKey and UserId in that order; the column
            // orders here match it.
            modelBuilder.Entity<tQQAspNetUserLogin>().Property(c => c.LoginProvider).HasColumnOrder(0);
            modelBuilder.Entity<tQQAspNetUserLogin>().Property(c => c.ProviderKey).HasColumnOrder(1);
            modelBuilder.Entity<tQQAspNetUserLogin>().Property(c => c.UserId).HasColumnOrder(2);
            modelBuilder.Entity<tQQAspNetUserLogin>().HasRequired(c => c.tQQAspNetUser).WithMany(c => c.tQQAspNetUserLogins).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUserRole>().ToTable("tQQAspNetUserRoles", "dbo");
            // Junction table between users and roles: the pair is the key, so a user can hold a
            // given role only once, and Find takes (UserId, RoleId).
            modelBuilder.Entity<tQQAspNetUserRole>().HasKey(c => new {c.UserId, c.RoleId});
            modelBuilder.Entity<tQQAspNetUserRole>().Property(c => c.UserId).HasColumnOrder(0);
            modelBuilder.Entity<tQQAspNetUserRole>().Property(c => c.RoleId).HasColumnOrder(1);
            modelBuilder.Entity<tQQAspNetUserRole>().HasRequired(c => c.tQQAspNetRole).WithMany(c => c.tQQAspNetUserRoles).HasForeignKey(c => c.RoleId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAspNetUserRole>().HasRequired(c => c.tQQAspNetUser).WithMany(c => c.tQQAspNetUserRoles).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            // Dependent end of the one-to-one with tQQAspNetRole declared at the top of this
            // method; RoleID is both the primary key and the link to the role.
            modelBuilder.Entity<tQQAspNetUserRoleTemplate>().ToTable("tQQAspNetUserRoleTemplates", "dbo");
            modelBuilder.Entity<tQQAspNetUserRoleTemplate>().HasKey(c => c.RoleID);
            modelBuilder.Entity<tQQAspNetUserRoleTemplate>().HasRequired(c => c.tQQAspNetRole).WithRequiredDependent(c => c.tQQAspNetUserRoleTemplate).WillCascadeOnDelete(false);
            // Links condition types to the SQL data types they accept, with its own surrogate key
            // rather than a composite one.
            modelBuilder.Entity<tQQConditionDataType>().ToTable("tQQConditionDataType", "dbo");
            modelBuilder.Entity<tQQConditionDataType>().HasKey(c => c.ConditionDataTypeId);
            modelBuilder.Entity<tQQConditionDataType>().HasRequired(c => c.tQQConditionType).WithMany(c => c.tQQConditionDataTypes).HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQConditionDataType>().HasRequired(c => c.tQQSQLDataType).WithMany(c => c.tQQConditionDataTypes).HasForeignKey(c => c.DataTypeId).WillCascadeOnDelete(false);
            // Conditions on views require a condition type, so a condition type cannot be deleted
            // while any view condition still refers to it.
            modelBuilder.Entity<tQQConditionType>().ToTable("tQQConditionType", "dbo");
            modelBuilder.Entity<tQQConditionType>().HasKey(c => c.ConditionTypeId);
            modelBuilder.Entity<tQQConditionType>().HasMany(v => v.tQQConditionDataTypes).WithRequired(v => v.tQQConditionType).HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQConditionType>().HasMany(v => v.tQQSQLViewConditions).WithRequired(v => v.tQQConditionType).HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            // Database rows are the parent of users, login history, tables, per-database query
            // types, user assignments and audit entries; only the user and audit links allow a
            // null DatabaseId.
            modelBuilder.Entity<tQQDatabase>().ToTable("tQQDatabase", "dbo");
            modelBuilder.Entity<tQQDatabase>().HasKey(c => c.DatabaseId);
            modelBuilder.Entity<tQQDatabase>().HasMany(v => v.tQQAspNetUsers).WithOptional(v => v.tQQDatabase).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQDatabase>().HasMany(v => v.tQQLoginHistories).WithRequired(v => v.tQQDatabase).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQDatabase>().HasMany(v => v.tQQTables).WithRequired(v => v.tQQDatabase).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQDatabase>().HasMany(v => v.tQQUserDatabases).WithRequired(v => v.tQQDatabase).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQDatabase>().HasMany(v => v.tQQTypeQueryByDatabases).WithRequired(v => v.tQQDatabase).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQDatabase>().HasMany(v => v.tQQAuditLogs).WithOptional(v => v.tQQDatabase).HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            // Every view join column must name a join type through JoinTypeId.
            modelBuilder.Entity<tQQJoinType>().ToTable("tQQJoinType", "dbo");
            modelBuilder.Entity<tQQJoinType>().HasKey(c => c.JoinTypeId);
            modelBuilder.Entity<tQQJoinType>().HasMany(v => v.tQQSQLViewJoinColumns).WithRequired(v => v.tQQJoinType).HasForeignKey(c => c.JoinTypeId).WillCascadeOnDelete(false);
            // Each login history row requires both a database and a user, so both foreign keys
            // must be set before SaveChanges.
            modelBuilder.Entity<tQQLoginHistory>().ToTable("tQQLoginHistory", "dbo");
            modelBuilder.Entity<tQQLoginHistory>().HasKey(c => c.Id);
            modelBuilder.Entity<tQQLoginHistory>().HasRequired(e => e.tQQDatabase).WithMany(v => v.tQQLoginHistories).HasForeignKey(e => e.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQLoginHistory>().HasRequired(e => e.tQQAspNetUser).WithMany(v => v.tQQLoginHistories).HasForeignKey(e => e.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSecurityOption>().ToTable("tQQSecurityOption", "dbo");
            modelBuilder.Entity<tQQSecurityOption>().HasKey(c => c.Id);
            modelBuilder.Entity<tQQSecurityOption>().HasRequired(e => e.tQQAspNetUser).WithMany(v => v.tQQSecurityOptions).HasForeignKey(e => e.AspNetUserId).WillCascadeOnDelete(false);
            // Creator columns are keyed by the owning exec plus a sequence number.
            modelBuilder.Entity<tQQSQLCreatorColumn>().ToTable("tQQSQLCreatorColumn", "dbo");
            modelBuilder.Entity<tQQSQLCreatorColumn>().HasKey(c => new {c.SQLExecId, c.SeqNo});
            modelBuilder.Entity<tQQSQLCreatorColumn>().Property(c => c.SQLExecId).HasColumnOrder(0);
            // SeqNo is an identity column inside the composite key, so the database assigns it on
            // insert and callers leave it unset; EF reads the generated value back after
            // SaveChanges.
            modelBuilder.Entity<tQQSQLCreatorColumn>().Property(c => c.SeqNo).HasColumnOrder(1).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            modelBuilder.Entity<tQQSQLCreatorColumn>().HasRequired(e => e.tQQSQLExec).WithMany(v => v.tQQSQLCreatorColumns).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            // FunctionId is optional, so a creator column may be a plain column with no SQL
            // function applied.
            modelBuilder.Entity<tQQSQLCreatorColumn>().HasOptional(e => e.tQQSQLFunction).WithMany(v => v.tQQSQLCreatorColumns).HasForeignKey(e => e.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLCreatorParam>().ToTable("tQQSQLCreatorParam", "dbo");
            // Unlike the creator columns, CreatorSeq here is not database-generated, so callers
            // must set it, and two params of one exec with the same CreatorSeq collide on the key.
            modelBuilder.Entity<tQQSQLCreatorParam>().HasKey(c => new {c.SQLExecId, c.CreatorSeq});
            modelBuilder.Entity<tQQSQLCreatorParam>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tQQSQLCreatorParam>().Property(c => c.CreatorSeq).HasColumnOrder(1);
            modelBuilder.Entity<tQQSQLCreatorParam>().HasRequired(e => e.tQQSQLExec).WithMany(v => v.tQQSQLCreatorParams).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLCreatorSortBy>().ToTable("tQQSQLCreatorSortBy", "dbo");
            // Same key shape as the creator params: SQLExecId plus a caller-supplied CreatorSeq.
            modelBuilder.Entity<tQQSQLCreatorSortBy>().HasKey(c => new {c.SQLExecId, c.CreatorSeq});
            modelBuilder.Entity<tQQSQLCreatorSortBy>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tQQSQLCreatorSortBy>().Property(c => c.CreatorSeq).HasColumnOrder(1);
            modelBuilder.Entity<tQQSQLCreatorSortBy>().HasRequired(e => e.tQQSQLExec).WithMany(v => v.tQQSQLCreatorSortBies).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLCreatorStaticWhere>().ToTable("tQQSQLCreatorStaticWhere", "dbo");
            modelBuilder.Entity<tQQSQLCreatorStaticWhere>().HasKey(c => new {c.SQLExecId, c.CreatorSeq});
            modelBuilder.Entity<tQQSQLCreatorStaticWhere>().Property(c => c.SQLExecId).HasColumnOrder(0);
            // CreatorSeq is generated by the database here, as SeqNo is for the creator columns,
            // so it is left unset on insert.
            modelBuilder.Entity<tQQSQLCreatorStaticWhere>().Property(c => c.CreatorSeq).HasColumnOrder(1).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            modelBuilder.Entity<tQQSQLCreatorStaticWhere>().HasRequired(e => e.tQQSQLExec).WithMany(v => v.tQQSQLCreatorStaticWheres).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLCreatorStaticWhere>().HasOptional(e => e.tQQSQLFunction).WithMany(v => v.tQQSQLCreatorStaticWheres).HasForeignKey(e => e.FunctionId).WillCascadeOnDelete(false);
            // Data types are referenced only through the condition-type link table mapped above.
            modelBuilder.Entity<tQQSQLDataType>().ToTable("tQQSQLDataType", "dbo");
            modelBuilder.Entity<tQQSQLDataType>().HasKey(v => v.DataTypeId);
            modelBuilder.Entity<tQQSQLDataType>().HasMany(v => v.tQQConditionDataTypes).WithRequired(v => v.tQQSQLDataType).HasForeignKey(c => c.DataTypeId).WillCascadeOnDelete(false);
            // An exec is the parent of its creator columns, params, sort entries, static where
            // clauses and exec params, all keyed by SQLExecId; deleting an exec first needs all of
            // those removed.
            modelBuilder.Entity<tQQSQLExec>().ToTable("tQQSQLExec", "dbo");
            modelBuilder.Entity<tQQSQLExec>().HasKey(v => v.SQLExecId);
            modelBuilder.Entity<tQQSQLExec>().HasMany(v => v.tQQSQLCreatorColumns).WithRequired(v => v.tQQSQLExec).HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExec>().HasMany(v => v.tQQSQLCreatorParams).WithRequired(v => v.tQQSQLExec).HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExec>().HasMany(v => v.tQQSQLCreatorSortBies).WithRequired(v => v.tQQSQLExec).HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExec>().HasMany(v => v.tQQSQLCreatorStaticWheres).WithRequired(v => v.tQQSQLExec).HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExec>().HasMany(v => v.tQQSQLExecParams).WithRequired(v => v.tQQSQLExec).HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            // StatusId is optional, while the SQL type and query type keys below are required and
            // must hold existing keys when saved.
            modelBuilder.Entity<tQQSQLExec>().HasOptional(e => e.tQQStatu).WithMany(v => v.tQQSQLExecs).HasForeignKey(e => e.StatusId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExec>().HasRequired(e => e.tQQTypeSQL).WithMany(v => v.tQQSQLExecs).HasForeignKey(e => e.SQLTypeKey).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExec>().HasRequired(e => e.tQQTypeQuery).WithMany(v => v.tQQSQLExecs).HasForeignKey(e => e.QuickQueryTypeKey).WillCascadeOnDelete(false);
            // Function relations may point to an exec or leave SQLExecId null.
            modelBuilder.Entity<tQQSQLExec>().HasMany(e => e.tQQSQLFunctionRelations).WithOptional(v => v.tQQSQLExec).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLExecParam>().ToTable("tQQSQLExecParam", "dbo");
            // Exec params are keyed by exec and ParamSeq, which callers supply since no database
            // generation is configured for it.
            modelBuilder.Entity<tQQSQLExecParam>().HasKey(c => new {c.SQLExecId, c.ParamSeq});
            modelBuilder.Entity<tQQSQLExecParam>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tQQSQLExecParam>().Property(c => c.ParamSeq).HasColumnOrder(1);
            modelBuilder.Entity<tQQSQLExecParam>().HasRequired(e => e.tQQSQLExec).WithMany(v => v.tQQSQLExecParams).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            // A view owns its columns, conditions, join columns and view tables, each required to
            // name the view through SQLViewId.
            modelBuilder.Entity<tQQSQLView>().ToTable("tQQSQLView", "dbo");
            modelBuilder.Entity<tQQSQLView>().HasKey(v => v.SQLViewId);
            modelBuilder.Entity<tQQSQLView>().HasMany(v => v.tQQSQLViewColumns).WithRequired(v => v.tQQSQLView).HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLView>().HasMany(v => v.tQQSQLViewConditions).WithRequired(v => v.tQQSQLView).HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLView>().HasMany(v => v.tQQSQLViewJoinColumns).WithRequired(v => v.tQQSQLView).HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            // View columns are reachable from a view both directly and through its view tables;
            // with cascade on along both paths SQL Server would reject the constraints as multiple
            // cascade paths, which keeping cascade off everywhere avoids.
            modelBuilder.Entity<tQQSQLView>().HasMany(v => v.tQQSQLViewTables).WithRequired(t => t.tQQSQLView).HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLView>().HasOptional(v => v.tQQStatu).WithMany(s => s.tQQSQLViews).HasForeignKey(v => v.StatusId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLView>().HasMany(v => v.tQQSQLFunctionRelations).WithOptional(s => s.tQQSQLView).HasForeignKey(v => v.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewColumn>().ToTable("tQQSQLViewColumn", "dbo");
            modelBuilder.Entity<tQQSQLViewColumn>().HasKey(v => v.SQLViewColumnId);
            modelBuilder.Entity<tQQSQLViewColumn>().HasRequired(c => c.tQQSQLView).WithMany(v => v.tQQSQLViewColumns).HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            // A view column may point to a view table, a table column and a function, each
            // optionally, so any of those foreign keys can be null.
            modelBuilder.Entity<tQQSQLViewColumn>().HasOptional(c => c.tQQSQLViewTable).WithMany(vt => vt.tQQSQLViewColumns).HasForeignKey(c => c.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewColumn>().HasOptional(c => c.tQQTableColumn).WithMany(t => t.tQQSQLViewColumns).HasForeignKey(c => c.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewColumn>().HasOptional(c => c.tQQSQLFunction).WithMany(t => t.tQQSQLViewColumns).HasForeignKey(c => c.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewCondition>().ToTable("tQQSQLViewCondition", "dbo");
            modelBuilder.Entity<tQQSQLViewCondition>().HasKey(v => v.SQLViewConditionId);
            modelBuilder.Entity<tQQSQLViewCondition>().HasRequired(c => c.tQQSQLView).WithMany(v => v.tQQSQLViewConditions).HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewCondition>().HasOptional(c => c.tQQSQLViewTable).WithMany(vt => vt.tQQSQLViewConditions).HasForeignKey(c => c.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewCondition>().HasOptional(c => c.tQQTableColumn).WithMany(tc => tc.tQQSQLViewConditions).HasForeignKey(c => c.TableColumnId).WillCascadeOnDelete(false);
            // Every view condition requires a condition type, while its view table, table column
            // and function links are optional.
            modelBuilder.Entity<tQQSQLViewCondition>().HasRequired(c => c.tQQConditionType).WithMany(ct => ct.tQQSQLViewConditions).HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewCondition>().HasOptional(v => v.tQQSQLFunction).WithMany(f => f.tQQSQLViewConditions).HasForeignKey(v => v.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewJoinColumn>().ToTable("tQQSQLViewJoinColumn", "dbo");
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasKey(v => v.SQLViewJoinColumnId);
            // Two relationships target tQQTableColumn, one for the left side and one for the right
            // side of a join, so each is paired with its own collection (tQQSQLViewJoinColumns and
            // tQQSQLViewJoinColumns1); without this explicit pairing EF could not tell the two
            // foreign keys apart.
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.tQQTableColumn).WithMany(lt => lt.tQQSQLViewJoinColumns).HasForeignKey(e => e.LeftTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.tQQTableColumn1).WithMany(rt => rt.tQQSQLViewJoinColumns1).HasForeignKey(e => e.RightTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasRequired(e => e.tQQJoinType).WithMany(jt => jt.tQQSQLViewJoinColumns).HasForeignKey(e => e.JoinTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasRequired(e => e.tQQSQLView).WithMany(v => v.tQQSQLViewJoinColumns).HasForeignKey(e => e.SQLViewId).WillCascadeOnDelete(false);
            // The same left and right split applies to view tables, through LeftViewTableId and
            // RightViewTableId.
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.tQQSQLViewTable).WithMany(lv => lv.tQQSQLViewJoinColumns).HasForeignKey(e => e.LeftViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.tQQSQLViewTable1).WithMany(rv => rv.tQQSQLViewJoinColumns1).HasForeignKey(e => e.RightViewTableId).WillCascadeOnDelete(false);
            // A view table places one table in one view: both SQLViewId and TableId are required.
            modelBuilder.Entity<tQQSQLViewTable>().ToTable("tQQSQLViewTable", "dbo");
            modelBuilder.Entity<tQQSQLViewTable>().HasKey(v => v.SQLViewTableId);
            modelBuilder.Entity<tQQSQLViewTable>().HasRequired(t => t.tQQSQLView).WithMany(v => v.tQQSQLViewTables).HasForeignKey(t => t.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewTable>().HasRequired(t => t.tQQTable).WithMany(t => t.tQQSQLViewTables).HasForeignKey(t => t.TableId).WillCascadeOnDelete(false);
            // These four collections repeat, from the view-table end, the links configured from
            // the column, condition and join-column ends above, and must stay in agreement with
            // them.
            modelBuilder.Entity<tQQSQLViewTable>().HasMany(t => t.tQQSQLViewColumns).WithOptional(v => v.tQQSQLViewTable).HasForeignKey(t => t.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewTable>().HasMany(t => t.tQQSQLViewConditions).WithOptional(vt => vt.tQQSQLViewTable).HasForeignKey(t => t.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewTable>().HasMany(t => t.tQQSQLViewJoinColumns).WithOptional(v => v.tQQSQLViewTable).HasForeignKey(t => t.LeftViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewTable>().HasMany(t => t.tQQSQLViewJoinColumns1).WithOptional(v => v.tQQSQLViewTable1).HasForeignKey(t => t.RightViewTableId).WillCascadeOnDelete(false);
            // The class name tQQStatu and the table name tQQStatus differ, so the table name must
            // be given explicitly here.
            modelBuilder.Entity<tQQStatu>().ToTable("tQQStatus", "dbo");
            modelBuilder.Entity<tQQStatu>().HasKey(v => v.StatusId);
            modelBuilder.Entity<tQQStatu>().HasMany(s => s.tQQSQLExecs).WithOptional(e => e.tQQStatu).HasForeignKey(e => e.StatusId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQStatu>().HasMany(s => s.tQQSQLViews).WithOptional(v => v.tQQStatu).HasForeignKey(v => v.StatusId).WillCascadeOnDelete(false);
            // A table must belong to a database, and a table column must belong to a table, so
            // rows are inserted in that order and deleted in reverse.
            modelBuilder.Entity<tQQTable>().ToTable("tQQTable", "dbo");
            modelBuilder.Entity<tQQTable>().HasKey(v => v.TableId);
            modelBuilder.Entity<tQQTable>().HasMany(s => s.tQQSQLViewTables).WithRequired(v => v.tQQTable).HasForeignKey(v => v.TableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTable>().HasMany(s => s.tQQTableColumns).WithRequired(v => v.tQQTable).HasForeignKey(v => v.TableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTable>().HasRequired(t => t.tQQDatabase).WithMany(v => v.tQQTables).HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTableColumn>().ToTable("tQQTableColumn", "dbo");
            modelBuilder.Entity<tQQTableColumn>().HasKey(v => v.TableColumnId);
            // Table columns are referenced optionally from view columns, conditions and both sides
            // of join columns, so deleting a column first requires clearing or deleting every such
            // reference.
            modelBuilder.Entity<tQQTableColumn>().HasMany(s => s.tQQSQLViewColumns).WithOptional(v => v.tQQTableColumn).HasForeignKey(v => v.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTableColumn>().HasMany(s => s.tQQSQLViewConditions).WithOptional(v => v.tQQTableColumn).HasForeignKey(v => v.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTableColumn>().HasMany(s => s.tQQSQLViewJoinColumns).WithOptional(v => v.tQQTableColumn).HasForeignKey(v => v.LeftTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTableColumn>().HasMany(s => s.tQQSQLViewJoinColumns1).WithOptional(v => v.tQQTableColumn1).HasForeignKey(v => v.RightTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTableColumn>().HasRequired(t => t.tQQTable).WithMany(v => v.tQQTableColumns).HasForeignKey(t => t.TableId).WillCascadeOnDelete(false);
            // The key is QuickQueryTypeKey, and execs must refer to one through the same property
            // name.
            modelBuilder.Entity<tQQTypeQuery>().ToTable("tQQTypeQuery", "dbo");
            modelBuilder.Entity<tQQTypeQuery>().HasKey(v => v.QuickQueryTypeKey);
            modelBuilder.Entity<tQQTypeQuery>().HasMany(s => s.tQQSQLExecs).WithRequired(v => v.tQQTypeQuery).HasForeignKey(v => v.QuickQueryTypeKey).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTypeQuery>().HasMany(s => s.tQQTypeQueryByDatabases).WithRequired(v => v.tQQTypeQuery).HasForeignKey(v => v.QuickQueryTypeKey).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTypeQueryByDatabase>().ToTable("tQQTypeQueryByDatabase", "dbo");
            // Junction between databases and query types; the pair is the key, so a query type is
            // enabled for a given database at most once, and Find takes (DatabaseId,
            // QuickQueryTypeKey).
            modelBuilder.Entity<tQQTypeQueryByDatabase>().HasKey(v => new {v.DatabaseId, v.QuickQueryTypeKey});
            modelBuilder.Entity<tQQTypeQueryByDatabase>().Property(c => c.DatabaseId).HasColumnOrder(0);
            modelBuilder.Entity<tQQTypeQueryByDatabase>().Property(c => c.QuickQueryTypeKey).HasColumnOrder(1);
            modelBuilder.Entity<tQQTypeQueryByDatabase>().HasRequired(t => t.tQQDatabase).WithMany(v => v.tQQTypeQueryByDatabases).HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTypeQueryByDatabase>().HasRequired(t => t.tQQTypeQuery).WithMany(v => v.tQQTypeQueryByDatabases).HasForeignKey(t => t.QuickQueryTypeKey).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQTypeSQL>().ToTable("tQQTypeSQL", "dbo");
            modelBuilder.Entity<tQQTypeSQL>().HasKey(v => v.SQLTypeKey);
            modelBuilder.Entity<tQQTypeSQL>().HasMany(s => s.tQQSQLExecs).WithRequired(v => v.tQQTypeSQL).HasForeignKey(v => v.SQLTypeKey).WillCascadeOnDelete(false);
            // Assignments of users to databases use a surrogate key UserDatabaseId, so unlike the
            // composite junction keys above, the key does not involve UserId or DatabaseId.
            modelBuilder.Entity<tQQUserDatabase>().ToTable("tQQUserDatabase", "dbo");
            modelBuilder.Entity<tQQUserDatabase>().HasKey(v => v.UserDatabaseId);
            modelBuilder.Entity<tQQUserDatabase>().HasRequired(t => t.tQQAspNetUser).WithMany(v => v.tQQUserDatabases).HasForeignKey(t => t.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQUserDatabase>().HasRequired(t => t.tQQDatabase).WithMany(v => v.tQQUserDatabases).HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            // Both links of an audit entry are optional, so entries can be saved without a user or
            // a database.
            modelBuilder.Entity<tQQAuditLog>().ToTable("tQQAuditLog", "dbo");
            modelBuilder.Entity<tQQAuditLog>().HasKey(v => v.AuditId);
            modelBuilder.Entity<tQQAuditLog>().HasOptional(t => t.tQQAspNetUser).WithMany(v => v.tQQAuditLogs).HasForeignKey(t => t.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQAuditLog>().HasOptional(t => t.tQQDatabase).WithMany(v => v.tQQAuditLogs).HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            // Functions are the parent of relations, parameters, syntax rows and category tags,
            // which require one, and are referenced optionally from view columns, creator columns,
            // view conditions and static where clauses.
            modelBuilder.Entity<tQQSQLFunction>().ToTable("tQQSQLFunction", "dbo");
            modelBuilder.Entity<tQQSQLFunction>().HasKey(f => f.FunctionId);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLFunctionRelations).WithRequired(fr => fr.tQQSQLFunction).HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLFunctionParameters).WithRequired(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLFunctionSyntaxs).WithRequired(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLViewColumns).WithOptional(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLCreatorColumns).WithOptional(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLViewConditions).WithOptional(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLCreatorStaticWheres).WithOptional(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunction>().HasMany(f => f.tQQSQLFunctionCatTags).WithRequired(tc => tc.tQQSQLFunction).HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunctionParameter>().ToTable("tQQSQLFunctionParameter", "dbo");
            modelBuilder.Entity<tQQSQLFunctionParameter>().HasKey(fr => fr.ParameterId);
            modelBuilder.Entity<tQQSQLFunctionParameter>().HasRequired(fr => fr.tQQSQLFunction).WithMany(f => f.tQQSQLFunctionParameters).HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunctionSyntax>().ToTable("tQQSQLFunctionSyntax", "dbo");
            modelBuilder.Entity<tQQSQLFunctionSyntax>().HasKey(fr => fr.SyntaxId);
            modelBuilder.Entity<tQQSQLFunctionSyntax>().HasRequired(fr => fr.tQQSQLFunction).WithMany(f => f.tQQSQLFunctionSyntaxs).HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            // A relation requires a function, while its view and exec links are each optional, so
            // a relation may name a view, an exec, both or neither.
            modelBuilder.Entity<tQQSQLFunctionRelation>().ToTable("tQQSQLFunctionRelation", "dbo");
            modelBuilder.Entity<tQQSQLFunctionRelation>().HasKey(fr => fr.RelationId);
            modelBuilder.Entity<tQQSQLFunctionRelation>().HasRequired(fr => fr.tQQSQLFunction).WithMany(f => f.tQQSQLFunctionRelations).HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunctionRelation>().HasOptional(fr => fr.tQQSQLView).WithMany(sv => sv.tQQSQLFunctionRelations).HasForeignKey(fr => fr.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunctionRelation>().HasOptional(fr => fr.tQQSQLExec).WithMany(tc => tc.tQQSQLFunctionRelations).HasForeignKey(fr => fr.SQLExecId).WillCascadeOnDelete(false);
            // Categories reach functions only through the tag table below.
            modelBuilder.Entity<tQQSQLFunctionCategory>().ToTable("tQQSQLFunctionCategory", "dbo");
            modelBuilder.Entity<tQQSQLFunctionCategory>().HasKey(c => c.FunctionCategoryId);
            modelBuilder.Entity<tQQSQLFunctionCategory>().HasMany(c => c.tQQSQLFunctionCatTags).WithRequired(ct => ct.tQQSQLFunctionCategory).HasForeignKey(c => c.FunctionCategoryId).WillCascadeOnDelete(false);
            // Tags join functions to categories with their own Id key, so the same function and
            // category pair is not unique by key alone.
            modelBuilder.Entity<tQQSQLFunctionCatTag>().ToTable("tQQSQLFunctionCatTag", "dbo");
            modelBuilder.Entity<tQQSQLFunctionCatTag>().HasKey(c => c.Id);
            modelBuilder.Entity<tQQSQLFunctionCatTag>().HasRequired(c => c.tQQSQLFunction).WithMany(ct => ct.tQQSQLFunctionCatTags).HasForeignKey(c => c.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLFunctionCatTag>().HasRequired(c => c.tQQSQLFunctionCategory).WithMany(ct => ct.tQQSQLFunctionCatTags).HasForeignKey(c => c.FunctionCategoryId).WillCascadeOnDelete(false);
        }
    
        /// <summary>
        /// Each set below is the entry point for querying and adding that entity; the mappings
        /// above govern their tables and links.
        /// </summary>
        public DbSet<tQQConditionType> tQQConditionTypes { get; set; }
        public DbSet<tQQSQLDataType> tQQSQLDataTypes { get; set; }
        public DbSet<tQQStatu> tQQStatus { get; set; }
        public DbSet<tQQTypeSQL> tQQTypeSQLs { get; set; }
        public DbSet<tQQJoinType> tQQJoinTypes { get; set; }
        /// <summary>
        /// tQQNonExcelDataType, tQQControl, tQQDefaultPasswordSetting and tQQPermission have sets
        /// here but no mapping in OnModelCreating, so their table names and keys come from Entity
        /// Framework conventions.
        /// </summary>
        public DbSet<tQQNonExcelDataType> tQQNonExcelDataTypes { get; set; }
        public DbSet<tQQConditionDataType> tQQConditionDataTypes { get; set; }
        public DbSet<tQQDatabase> tQQDatabases { get; set; }
        public DbSet<tQQTable> tQQTables { get; set; }
        public DbSet<tQQTableColumn> tQQTableColumns { get; set; }
        public DbSet<tQQSQLExec> tQQSQLExecs { get; set; }
        public DbSet<tQQSQLView> tQQSQLViews { get; set; }
        public DbSet<tQQSQLViewTable> tQQSQLViewTables { get; set; }
        public DbSet<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
        public DbSet<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        public DbSet<tQQAspNetUser> tQQAspNetUsers { get; set; }
        public DbSet<tQQAspNetRole> tQQAspNetRoles { get; set; }
        public DbSet<tQQAspNetUserRoleTemplate> tQQAspNetUserRoleTemplates { get; set; }
        /// <summary>
        /// Returns a new context built with the parameterless constructor, typed only as
        /// IDisposable, so the caller owns it and must dispose it and cast it to reach the sets.
        /// </summary>
        internal static System.IDisposable Create()
        {
            return new SQLServerEQQueryEntities();
        }
        public DbSet<tQQAspNetUserRole> tQQAspNetUserRoles { get; set; }
        public DbSet<tQQAspNetUserClaim> tQQAspNetUserClaims { get; set; }
        public DbSet<tQQLoginHistory> tQQLoginHistories { get; set; }
        public DbSet<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public DbSet<tQQSecurityOption> tQQSecurityOptions { get; set; }
        public DbSet<tQQAspNetUserLogin> tQQAspNetUserLogins { get; set; }
        public DbSet<tQQTypeQueryByDatabase> tQQTypeQueryByDatabases { get; set; }
        public DbSet<tQQSQLCreatorStaticWhere> tQQSQLCreatorStaticWheres { get; set; }
        /// <summary>
        /// Table name and key for this set come from convention, since OnModelCreating does not
        /// configure it.
        /// </summary>
        public DbSet<tQQControl> tQQControls { get; set; }
        public DbSet<tQQDefaultPasswordSetting> tQQDefaultPasswordSettings { get; set; }
        public DbSet<tQQUserDatabase> tQQUserDatabases { get; set; }
        public DbSet<tQQPermission> tQQPermissions { get; set; }
        public DbSet<tQQSQLCreatorColumn> tQQSQLCreatorColumns { get; set; }
        public DbSet<tQQSQLCreatorParam> tQQSQLCreatorParams { get; set; }
        public DbSet<tQQSQLCreatorSortBy> tQQSQLCreatorSortBies { get; set; }
        public DbSet<tQQSQLExecParam> tQQSQLExecParams { get; set; }
        public DbSet<tQQTypeQuery> tQQTypeQueries { get; set; }
        /// <summary>
        /// Audit entries are mapped above with optional user and database links.
        /// </summary>
        public DbSet<tQQAuditLog> tQQAuditLogs { get; set; }
        public DbSet<tQQSQLFunction> tQQSQLFunctions { get; set; }
        public DbSet<tQQSQLFunctionParameter> tQQSQLFunctionParameters { get; set; }
        public DbSet<tQQSQLFunctionSyntax> tQQSQLFunctionSyntaxs { get; set; }
        public DbSet<tQQSQLFunctionRelation> tQQSQLFunctionRelations { get; set; }
        public DbSet<tQQSQLFunctionCategory> tQQSQLFunctionCategorys { get; set; }
        /// <summary>
        /// Category tags, as mapped above, require both a function and a category.
        /// </summary>
        public DbSet<tQQSQLFunctionCatTag> tQQSQLFunctionCatTags { get; set; }
    }
}
