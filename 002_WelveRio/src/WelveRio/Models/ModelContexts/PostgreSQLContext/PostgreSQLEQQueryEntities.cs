/*
 * Entity Framework 6 context for the system database when it runs on PostgreSQL. Each DbSet
 * exposes one tQQ table to the repositories, which get a fresh context from
 * IPostgreSQLEQQDbContext.Create() and dispose it when done. OnModelCreating adds only the
 * relationships that the entity attributes cannot express.
 */
using System.Data.Common;
using System.Data.Entity;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    // The system database on PostgreSQL: the same sets as SQLServerEQQueryEntities over the PostgreSQL entities,
    // whose [Table]/[Key]/[ForeignKey] attributes give tables, keys and most relationships.
    public class PostgreSQLEQQueryEntities : DbContext
    {
        /// <summary>
        /// Reads the connection string named PostgreSQLEQQueryEntities from the application
        /// configuration.
        /// </summary>
        public PostgreSQLEQQueryEntities()
            : base("name=PostgreSQLEQQueryEntities")
        {
        }

        /// <summary>
        /// Uses a connection that is already built. Passing true makes the context own it, so
        /// disposing the context also disposes the connection.
        /// </summary>
        public PostgreSQLEQQueryEntities(DbConnection connection) : base(connection, true) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base call runs first, so the explicit mappings below are applied on top of the
            // default conventions.
            base.OnModelCreating(modelBuilder);
            // Pairs the attributes leave open: two join columns per table column and per view table, and role 1:1 template.
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.LeftTableColumn).WithMany(c => c.tQQSQLViewJoinColumns).HasForeignKey(e => e.LeftTableColumnId).WillCascadeOnDelete(false);
            // The right-side column maps to the second collection, tQQSQLViewJoinColumn1, so that
            // EF does not merge it with the left-side relationship. Cascade delete is off, so a
            // column with join columns cannot be deleted until those rows are removed.
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.RightTableColumn).WithMany(c => c.tQQSQLViewJoinColumn1).HasForeignKey(e => e.RightTableColumnId).WillCascadeOnDelete(false);
            // The same left/right split for view tables. Callers must remove join columns before
            // the view tables they point to.
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.LeftViewTable).WithMany(t => t.tQQSQLViewJoinColumns).HasForeignKey(e => e.LeftViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tQQSQLViewJoinColumn>().HasOptional(e => e.RightViewTable).WithMany(t => t.tQQSQLViewJoinColumn1).HasForeignKey(e => e.RightViewTableId).WillCascadeOnDelete(false);
            // Role and user-role template are one-to-one and both sides are required. The role is
            // the principal, so the template shares the role's key. Cascade delete is off here as
            // well.
            modelBuilder.Entity<tQQAspNetRole>().HasRequired(r => r.tQQAspNetUserRoleTemplate).WithRequiredPrincipal(t => t.tQQAspNetRole).WillCascadeOnDelete(false);
        }

        /// <summary>
        /// Each set is queried by repositories through LINQ. Adding or removing a set changes which
        /// tables this context can reach.
        /// </summary>
        public DbSet<tQQConditionType> tQQConditionTypes { get; set; }
        public DbSet<tQQSQLDataType> tQQSQLDataTypes { get; set; }
        public DbSet<tQQStatus> tQQStatuses { get; set; }
        public DbSet<tQQTypeSQL> tQQTypeSQLs { get; set; }
        public DbSet<tQQJoinType> tQQJoinTypes { get; set; }
        public DbSet<tQQNonExcelDataType> tQQNonExcelDataTypes { get; set; }
        public DbSet<tQQConditionDataType> tQQConditionDataTypes { get; set; }
        public DbSet<tQQDatabase> tQQDatabases { get; set; }
        public DbSet<tQQTable> tQQTables { get; set; }
        public DbSet<tQQTableColumn> tQQTableColumns { get; set; }
        public DbSet<tQQSQLExec> tQQSQLExecs { get; set; }
        public DbSet<tQQSQLView> tQQSQLViews { get; set; }
        public DbSet<tQQSQLViewTable> tQQSQLViewTables { get; set; }
        /// <summary>
        /// Join-column rows refer to view tables and table columns, and delete does not cascade for
        /// those references. When a view is replaced, these rows are removed first.
        /// </summary>
        public DbSet<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
        public DbSet<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        public DbSet<tQQAspNetUser> tQQAspNetUsers { get; set; }
        public DbSet<tQQAspNetRole> tQQAspNetRoles { get; set; }
        public DbSet<tQQAspNetUserRoleTemplate> tQQAspNetUserRoleTemplates { get; set; }
        public DbSet<tQQAspNetUserRole> tQQAspNetUserRoles { get; set; }
        public DbSet<tQQAspNetUserClaim> tQQAspNetUserClaims { get; set; }
        public DbSet<tQQLoginHistory> tQQLoginHistories { get; set; }
        public DbSet<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public DbSet<tQQSecurityOption> tQQSecurityOptions { get; set; }
        public DbSet<tQQAspNetUserLogin> tQQAspNetUserLogins { get; set; }
        public DbSet<tQQTypeQueryByDatabase> tQQTypeQueryByDatabases { get; set; }
        public DbSet<tQQSQLCreatorStaticWhere> tQQSQLCreatorStaticWheres { get; set; }
        public DbSet<tQQControl> tQQControls { get; set; }
        public DbSet<tQQDefaultPasswordSetting> tQQDefaultPasswordSettings { get; set; }
        public DbSet<tQQUserDatabase> tQQUserDatabases { get; set; }
        public DbSet<tQQPermission> tQQPermissions { get; set; }
        public DbSet<tQQSQLCreatorColumn> tQQSQLCreatorColumns { get; set; }
        public DbSet<tQQSQLCreatorParam> tQQSQLCreatorParams { get; set; }
        public DbSet<tQQSQLCreatorSortBy> tQQSQLCreatorSortBies { get; set; }
        public DbSet<tQQSQLExecParam> tQQSQLExecParams { get; set; }
        public DbSet<tQQTypeQuery> tQQTypeQueries { get; set; }
        public DbSet<tQQAuditLog> tQQAuditLogs { get; set; }
        public DbSet<tQQSQLFunction> tQQSQLFunctions { get; set; }
        public DbSet<tQQSQLFunctionParameter> tQQSQLFunctionParameters { get; set; }
        public DbSet<tQQSQLFunctionSyntax> tQQSQLFunctionSyntaxs { get; set; }
        public DbSet<tQQSQLFunctionRelation> tQQSQLFunctionRelations { get; set; }
        public DbSet<tQQSQLFunctionCategory> tQQSQLFunctionCategorys { get; set; }
        public DbSet<tQQSQLFunctionCatTag> tQQSQLFunctionCatTags { get; set; }
    }
}
