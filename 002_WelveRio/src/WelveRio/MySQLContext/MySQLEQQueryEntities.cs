/*
 * Maps the application's entity classes onto database tables through an Entity Framework 6
 * DbContext, fixing for each type its table name, primary key and every foreign-key link to other
 * types. A context is built either from the named connection string in the application
 * configuration or from a DbConnection the caller hands over, and Create returns the
 * configuration-based one. EF calls OnModelCreating the first time the context type is used, and
 * the model it builds there governs every query and SaveChanges made through the DbSet properties
 * at the end of the class. Cascade delete is switched off on the links, so dependent rows must be
 * deleted or re-pointed before their parent.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Common;

    /// <summary>
    /// An instance tracks every entity it loads or attaches until it is disposed, so it is meant to
    /// be short-lived and used by one thread at a time, as is usual for DbContext.
    /// </summary>
    public class MySQLEQQueryEntities : DbContext
    {
        /// <summary>
        /// The "name=" prefix makes EF look the connection string up in the configuration file and
        /// throw if no entry with that name exists, instead of falling back to a database named by
        /// convention.
        /// </summary>
        public MySQLEQQueryEntities()
            : base("name=MySQLEQQueryEntities")
        {
        }

        /// <summary>
        /// Passing true for contextOwnsConnection hands the connection over: disposing this context
        /// also disposes the connection, so the caller must not reuse it afterwards.
        /// </summary>
        public MySQLEQQueryEntities(DbConnection connection) : base(connection, true)
        {
            
        }
        
        /// <summary>
        /// EF runs this once per context type per application domain and caches the resulting
        /// model, so changes here take effect only after a restart. Each relationship below is
        /// declared from both ends, once from the principal and once from the dependent, and EF
        /// merges the two into one association. When you change a foreign key, a multiplicity or a
        /// cascade setting, change its mirror too, or the builder may fail on the conflicting
        /// settings.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Calling the base first keeps any configuration it applies ahead of the explicit
            // mappings that follow, so the calls below win where they overlap.
            base.OnModelCreating(modelBuilder);

            // An explicit ToTable pins the table name, so EF's default pluralizing convention
            // cannot rename it. Some tables here are plural and some singular, and each must match
            // the existing schema exactly.
            modelBuilder.Entity<tqqaspnetrole>()
                .ToTable("tqqaspnetroles")
                .HasKey(c => c.Id);
            // The user-role link row needs a role, and without cascade a role can be deleted only
            // if its user-role rows are deleted in the same SaveChanges or earlier. EF orders the
            // deletes so the dependents go first.
            modelBuilder.Entity<tqqaspnetrole>()
                .HasMany(v => v.tqqaspnetuserroles)
                .WithRequired(v => v.tqqaspnetrole)
                .HasForeignKey(c => c.RoleId).WillCascadeOnDelete(false);
            // This is a one-to-one link with a shared primary key: the role is the principal, and
            // the template's key doubles as the foreign key to the role's Id, so each role has at
            // most one template row.
            modelBuilder.Entity<tqqaspnetrole>()
                .HasRequired(v => v.tqqaspnetuserroletemplate)
                .WithRequiredPrincipal(v => v.tqqaspnetrole).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuser>()
                .ToTable("tqqaspnetusers")
                .HasKey(c => c.Id);
            // Claims, logins, roles, login history and user-database rows all reach the user
            // through a column named UserId. The security options further down use AspNetUserId
            // instead.
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqqaspnetuserclaims)
                .WithRequired(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqqaspnetuserlogins)
                .WithRequired(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqqaspnetuserroles)
                .WithRequired(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqqloginhistories)
                .WithRequired(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqqsecurityoptions)
                .WithRequired(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.AspNetUserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqquserdatabases)
                .WithRequired(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            // The database link is optional, so DatabaseId must be a nullable property, and a user
            // row may exist with no database assigned.
            modelBuilder.Entity<tqqaspnetuser>()
                .HasOptional(c => c.tqqdatabase)
                .WithMany(c => c.tqqaspnetusers)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            // Audit rows point at a user optionally. When a user is deleted while its audit rows
            // are tracked, EF sets their UserId to null rather than deleting them. Untracked audit
            // rows are left to the database's own foreign-key rule.
            modelBuilder.Entity<tqqaspnetuser>()
                .HasMany(v => v.tqqauditlogs)
                .WithOptional(v => v.tqqaspnetuser)
                .HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuserclaim>()
                .ToTable("tqqaspnetuserclaims")
                .HasKey(c => c.Id);
            modelBuilder.Entity<tqqaspnetuserclaim>()
                .HasRequired(c => c.tqqaspnetuser).WithMany(c => c.tqqaspnetuserclaims).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);

            // A login is identified by the provider, the provider's key and the user together, so
            // the same provider key may appear for different users but only once per user.
            modelBuilder.Entity<tqqaspnetuserlogin>()
                .ToTable("tqqaspnetuserlogins")
                .HasKey(c => new
                {
                    c.LoginProvider,
                    c.ProviderKey,
                    c.UserId
                });
            // The column orders match the order in the HasKey anonymous type, which is also the
            // order Find expects, for example Find(provider, key, userId).
            modelBuilder.Entity<tqqaspnetuserlogin>().Property(c => c.LoginProvider).HasColumnOrder(0);
            modelBuilder.Entity<tqqaspnetuserlogin>().Property(c => c.ProviderKey).HasColumnOrder(1);
            modelBuilder.Entity<tqqaspnetuserlogin>().Property(c => c.UserId).HasColumnOrder(2);
            modelBuilder.Entity<tqqaspnetuserlogin>()
                .HasRequired(c => c.tqqaspnetuser).WithMany(c => c.tqqaspnetuserlogins).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);

            // The composite key means a given user can hold a given role at most once. A second
            // add of the same pair fails at SaveChanges.
            modelBuilder.Entity<tqqaspnetuserrole>()
                .ToTable("tqqaspnetuserroles")
                .HasKey(c => new {
                    c.UserId,
                    c.RoleId
                });
            modelBuilder.Entity<tqqaspnetuserrole>().Property(c => c.UserId).HasColumnOrder(0);
            modelBuilder.Entity<tqqaspnetuserrole>().Property(c => c.RoleId).HasColumnOrder(1);
            modelBuilder.Entity<tqqaspnetuserrole>()
                .HasRequired(c => c.tqqaspnetrole).WithMany(c => c.tqqaspnetuserroles).HasForeignKey(c => c.RoleId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqaspnetuserrole>()
                .HasRequired(c => c.tqqaspnetuser).WithMany(c => c.tqqaspnetuserroles).HasForeignKey(c => c.UserId).WillCascadeOnDelete(false);

            // The key is RoleID, not a generated Id, because the one-to-one mapping makes this
            // column the foreign key to the role as well. A template must be saved with the RoleID
            // of an existing role.
            modelBuilder.Entity<tqqaspnetuserroletemplate>()
                .ToTable("tqqaspnetuserroletemplates")
                .HasKey(c => c.RoleID);
            // WithRequiredDependent is the mirror of WithRequiredPrincipal on the role side. Both
            // must name the template as the dependent, or EF cannot tell which key carries the
            // reference.
            modelBuilder.Entity<tqqaspnetuserroletemplate>()
                .HasRequired(c => c.tqqaspnetrole)
                .WithRequiredDependent(c => c.tqqaspnetuserroletemplate).WillCascadeOnDelete(false);

            // Pairs a condition type with an SQL data type. This entity has its own single-column
            // key, so unlike the user-role table the model alone does not make a (ConditionTypeId,
            // DataTypeId) pair unique.
            modelBuilder.Entity<tqqconditiondatatype>()
                .ToTable("tqqconditiondatatype")
                .HasKey(c => c.ConditionDataTypeId);
            modelBuilder.Entity<tqqconditiondatatype>()
                .HasRequired(c => c.tqqconditiontype)
                .WithMany(c => c.tqqconditiondatatypes)
                .HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqconditiondatatype>()
                .HasRequired(c => c.tqqsqldatatype)
                .WithMany(c => c.tqqconditiondatatypes)
                .HasForeignKey(c => c.DataTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqconditiontype>()
                .ToTable("tqqconditiontype")
                .HasKey(c => c.ConditionTypeId);
            modelBuilder.Entity<tqqconditiontype>()
                .HasMany(v => v.tqqconditiondatatypes)
                .WithRequired(v => v.tqqconditiontype)
                .HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            // Every view condition must name a condition type, and a condition type cannot be
            // deleted while conditions still use it.
            modelBuilder.Entity<tqqconditiontype>()
                .HasMany(v => v.tqqsqlviewconditions)
                .WithRequired(v => v.tqqconditiontype)
                .HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);

            // The database entity is the principal for users, login history, tables, user-database
            // links, query-type links and audit rows. Only the user and audit links are optional,
            // so deleting a database requires first removing every row on the four required links.
            modelBuilder.Entity<tqqdatabase>()
                .ToTable("tqqdatabase")
                .HasKey(c => c.DatabaseId);
            modelBuilder.Entity<tqqdatabase>()
                .HasMany(v => v.tqqaspnetusers)
                .WithOptional(v => v.tqqdatabase)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqdatabase>()
                .HasMany(v => v.tqqloginhistories)
                .WithRequired(v => v.tqqdatabase)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqdatabase>()
                .HasMany(v => v.tqqtables)
                .WithRequired(v => v.tqqdatabase)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqdatabase>()
                .HasMany(v => v.tqquserdatabases)
                .WithRequired(v => v.tqqdatabase)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqdatabase>()
                .HasMany(v => v.tqqtypequerybydatabases)
                .WithRequired(v => v.tqqdatabase)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqdatabase>()
                .HasMany(v => v.tqqauditlogs)
                .WithOptional(v => v.tqqdatabase)
                .HasForeignKey(c => c.DatabaseId).WillCascadeOnDelete(false);
            // Join types are a lookup that every join column must reference through JoinTypeId.
            modelBuilder.Entity<tqqjointype>()
                .ToTable("tqqjointype")
                .HasKey(c => c.JoinTypeId);
            modelBuilder.Entity<tqqjointype>()
                .HasMany(v => v.tqqsqlviewjoincolumns)
                .WithRequired(v => v.tqqjointype)
                .HasForeignKey(c => c.JoinTypeId).WillCascadeOnDelete(false);

            // A login history row requires both a database and a user. Neither side cascades, so
            // history keeps both parents from being deleted until it is removed.
            modelBuilder.Entity<tqqloginhistory>()
                .ToTable("tqqloginhistory")
                .HasKey(c => c.Id);
            modelBuilder.Entity<tqqloginhistory>()
                .HasRequired(e => e.tqqdatabase)
                .WithMany(v => v.tqqloginhistories)
                .HasForeignKey(e => e.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqloginhistory>()
                .HasRequired(e => e.tqqaspnetuser)
                .WithMany(v => v.tqqloginhistories)
                .HasForeignKey(e => e.UserId).WillCascadeOnDelete(false);

            // Security options hang off the user through AspNetUserId, the only user foreign key
            // in this model not named UserId.
            modelBuilder.Entity<tqqsecurityoption>()
                .ToTable("tqqsecurityoption")
                .HasKey(c => c.Id);
            modelBuilder.Entity<tqqsecurityoption>()
                .HasRequired(e => e.tqqaspnetuser)
                .WithMany(v => v.tqqsecurityoptions)
                .HasForeignKey(e => e.AspNetUserId).WillCascadeOnDelete(false);

            // A creator column belongs to one SQL exec and is numbered within it. The pair
            // (SQLExecId, SeqNo) is the key, with SQLExecId as column 0, so Find(execId, seqNo)
            // locates a row.
            modelBuilder.Entity<tqqsqlcreatorcolumn>()
                .ToTable("tqqsqlcreatorcolumn")
                .HasKey(c => new { c.SQLExecId, c.SeqNo });
            modelBuilder.Entity<tqqsqlcreatorcolumn>().Property(c => c.SQLExecId).HasColumnOrder(0);
            // SeqNo is store-generated, so EF leaves it out of the INSERT and reads the database's
            // value back after SaveChanges. Any SeqNo set on a new entity is replaced, and only
            // SQLExecId comes from the caller.
            modelBuilder.Entity<tqqsqlcreatorcolumn>().Property(c => c.SeqNo).HasColumnOrder(1)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            modelBuilder.Entity<tqqsqlcreatorcolumn>()
                .HasRequired(e => e.tqqsqlexec)
                .WithMany(v => v.tqqsqlcreatorcolumns)
                .HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            // FunctionId is optional here, so it must be nullable, and a creator column can exist
            // with no SQL function applied.
            modelBuilder.Entity<tqqsqlcreatorcolumn>()
                .HasOptional(e => e.tqqsqlfunction)
                .WithMany(v => v.tqqsqlcreatorcolumns)
                .HasForeignKey(e => e.FunctionId).WillCascadeOnDelete(false);

            // Unlike the creator columns, CreatorSeq is not store-generated here. The caller must
            // assign it, and it must be unique within each SQLExecId. For example, two params for
            // exec 7 need CreatorSeq values such as 1 and 2, or SaveChanges fails on the duplicate
            // key.
            modelBuilder.Entity<tqqsqlcreatorparam>()
                .ToTable("tqqsqlcreatorparam")
                .HasKey(c => new { c.SQLExecId, c.CreatorSeq });
            modelBuilder.Entity<tqqsqlcreatorparam>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tqqsqlcreatorparam>().Property(c => c.CreatorSeq).HasColumnOrder(1);
            modelBuilder.Entity<tqqsqlcreatorparam>()
                .HasRequired(e => e.tqqsqlexec)
                .WithMany(v => v.tqqsqlcreatorparams)
                .HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);

            // Sort-by rows follow the same caller-assigned numbering as the creator params, so
            // their order within an exec is whatever CreatorSeq the caller gives.
            modelBuilder.Entity<tqqsqlcreatorsortby>()
                .ToTable("tqqsqlcreatorsortby")
                .HasKey(c => new { c.SQLExecId, c.CreatorSeq });
            modelBuilder.Entity<tqqsqlcreatorsortby>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tqqsqlcreatorsortby>().Property(c => c.CreatorSeq).HasColumnOrder(1);
            modelBuilder.Entity<tqqsqlcreatorsortby>()
                .HasRequired(e => e.tqqsqlexec)
                .WithMany(v => v.tqqsqlcreatorsortbies)
                .HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);

            // Static-where rows use a store-generated CreatorSeq like SeqNo on the creator
            // columns, so only SQLExecId is supplied on insert.
            modelBuilder.Entity<tqqsqlcreatorstaticwhere>()
                .ToTable("tqqsqlcreatorstaticwhere")
                .HasKey(c => new { c.SQLExecId, c.CreatorSeq });
            modelBuilder.Entity<tqqsqlcreatorstaticwhere>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tqqsqlcreatorstaticwhere>().Property(c => c.CreatorSeq).HasColumnOrder(1)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            modelBuilder.Entity<tqqsqlcreatorstaticwhere>()
                .HasRequired(e => e.tqqsqlexec)
                .WithMany(v => v.tqqsqlcreatorstaticwheres)
                .HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlcreatorstaticwhere>()
                .HasOptional(e => e.tqqsqlfunction)
                .WithMany(v => v.tqqsqlcreatorstaticwheres)
                .HasForeignKey(e => e.FunctionId).WillCascadeOnDelete(false);

            // SQL data types are a lookup referenced only by the condition-data-type pairs.
            modelBuilder.Entity<tqqsqldatatype>()
                .ToTable("tqqsqldatatype")
                .HasKey(v => v.DataTypeId);
            modelBuilder.Entity<tqqsqldatatype>()
                .HasMany(v => v.tqqconditiondatatypes)
                .WithRequired(v => v.tqqsqldatatype)
                .HasForeignKey(c => c.DataTypeId).WillCascadeOnDelete(false);

            // The SQL exec is the principal for its creator columns, params, sort-bys, static
            // wheres and exec params, all keyed by SQLExecId. Without cascade, deleting an exec
            // requires deleting all five child sets first.
            modelBuilder.Entity<tqqsqlexec>()
                .ToTable("tqqsqlexec")
                .HasKey(v => v.SQLExecId);
            modelBuilder.Entity<tqqsqlexec>()
                .HasMany(v => v.tqqsqlcreatorcolumns)
                .WithRequired(v => v.tqqsqlexec)
                .HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlexec>()
                .HasMany(v => v.tqqsqlcreatorparams)
                .WithRequired(v => v.tqqsqlexec)
                .HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlexec>()
                .HasMany(v => v.tqqsqlcreatorsortbies)
                .WithRequired(v => v.tqqsqlexec)
                .HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlexec>()
                .HasMany(v => v.tqqsqlcreatorstaticwheres)
                .WithRequired(v => v.tqqsqlexec)
                .HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlexec>()
                .HasMany(v => v.tqqsqlexecparams)
                .WithRequired(v => v.tqqsqlexec)
                .HasForeignKey(c => c.SQLExecId).WillCascadeOnDelete(false);
            // The status is optional, so an exec may have a null StatusId. Deleting a tracked
            // status nulls StatusId on its tracked execs.
            modelBuilder.Entity<tqqsqlexec>()
                .HasOptional(e => e.tqqstatu)
                .WithMany(v => v.tqqsqlexecs)
                .HasForeignKey(e => e.StatusId).WillCascadeOnDelete(false);
            // Both type keys are required, so an exec cannot be saved without a valid SQLTypeKey
            // and QuickQueryTypeKey.
            modelBuilder.Entity<tqqsqlexec>()
                .HasRequired(e => e.tqqtypesql)
                .WithMany(v => v.tqqsqlexecs)
                .HasForeignKey(e => e.SQLTypeKey).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlexec>()
                .HasRequired(e => e.tqqtypequery)
                .WithMany(v => v.tqqsqlexecs)
                .HasForeignKey(e => e.QuickQueryTypeKey).WillCascadeOnDelete(false);
            // Function relations may point at an exec, at a view, or at neither, since both
            // SQLExecId and SQLViewId are optional on them.
            modelBuilder.Entity<tqqsqlexec>()
                .HasMany(e => e.tqqsqlfunctionrelations)
                .WithOptional(v => v.tqqsqlexec)
                .HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);

            // Exec params are keyed by the exec and a caller-assigned ParamSeq. For example,
            // Find(5, 2) returns the second param of exec 5 only if the caller saved it with
            // ParamSeq 2.
            modelBuilder.Entity<tqqsqlexecparam>()
                .ToTable("tqqsqlexecparam")
                .HasKey(c => new { c.SQLExecId, c.ParamSeq });
            modelBuilder.Entity<tqqsqlexecparam>().Property(c => c.SQLExecId).HasColumnOrder(0);
            modelBuilder.Entity<tqqsqlexecparam>().Property(c => c.ParamSeq).HasColumnOrder(1);
            modelBuilder.Entity<tqqsqlexecparam>()
                .HasRequired(e => e.tqqsqlexec).WithMany(v => v.tqqsqlexecparams).HasForeignKey(e => e.SQLExecId).WillCascadeOnDelete(false);

            // The view is the principal for its columns, conditions, join columns and view tables,
            // all required through SQLViewId. Its status and function relations are optional.
            modelBuilder.Entity<tqqsqlview>()
                .ToTable("tqqsqlview")
                .HasKey(v => v.SQLViewId);
            modelBuilder.Entity<tqqsqlview>()
                .HasMany(v => v.tqqsqlviewcolumns)
                .WithRequired(v => v.tqqsqlview)
                .HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlview>()
                .HasMany(v => v.tqqsqlviewconditions)
                .WithRequired(v => v.tqqsqlview)
                .HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlview>()
                .HasMany(v => v.tqqsqlviewjoincolumns)
                .WithRequired(v => v.tqqsqlview)
                .HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlview>()
                .HasMany(v => v.tqqsqlviewtables)
                .WithRequired(t => t.tqqsqlview)
                .HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlview>()
                .HasOptional(v => v.tqqstatu)
                .WithMany(s => s.tqqsqlviews)
                .HasForeignKey(v => v.StatusId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlview>()
                .HasMany(v => v.tqqsqlfunctionrelations)
                .WithOptional(s => s.tqqsqlview)
                .HasForeignKey(v => v.SQLViewId).WillCascadeOnDelete(false);

            // A view column must belong to a view, but its view table, table column and function
            // are each optional. Each of those foreign keys therefore has to be nullable, and any
            // of them may be empty on a row.
            modelBuilder.Entity<tqqsqlviewcolumn>()
                .ToTable("tqqsqlviewcolumn")
                .HasKey(v => v.SQLViewColumnId);
            modelBuilder.Entity<tqqsqlviewcolumn>()
                .HasRequired(c => c.tqqsqlview)
                .WithMany(v => v.tqqsqlviewcolumns)
                .HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcolumn>()
                .HasOptional(c => c.tqqsqlviewtable)
                .WithMany(vt => vt.tqqsqlviewcolumns)
                .HasForeignKey(c => c.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcolumn>()
                .HasOptional(c => c.tqqtablecolumn)
                .WithMany(t => t.tqqsqlviewcolumns)
                .HasForeignKey(c => c.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcolumn>()
                .HasOptional(c => c.tqqsqlfunction)
                .WithMany(t => t.tqqsqlviewcolumns)
                .HasForeignKey(c => c.FunctionId).WillCascadeOnDelete(false);

            // A condition needs a view and a condition type, while its view table, table column
            // and function are optional.
            modelBuilder.Entity<tqqsqlviewcondition>()
                .ToTable("tqqsqlviewcondition")
                .HasKey(v => v.SQLViewConditionId);
            modelBuilder.Entity<tqqsqlviewcondition>()
                .HasRequired(c => c.tqqsqlview)
                .WithMany(v => v.tqqsqlviewconditions)
                .HasForeignKey(c => c.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcondition>()
                .HasOptional(c => c.tqqsqlviewtable)
                .WithMany(vt => vt.tqqsqlviewconditions)
                .HasForeignKey(c => c.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcondition>()
                .HasOptional(c => c.tqqtablecolumn)
                .WithMany(tc => tc.tqqsqlviewconditions)
                .HasForeignKey(c => c.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcondition>()
                .HasRequired(c => c.tqqconditiontype)
                .WithMany(ct => ct.tqqsqlviewconditions)
                .HasForeignKey(c => c.ConditionTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewcondition>()
                .HasOptional(v => v.tqqsqlfunction)
                .WithMany(f => f.tqqsqlviewconditions)
                .HasForeignKey(v => v.FunctionId).WillCascadeOnDelete(false);

            // A join column relates two sides, so it carries two foreign keys to table columns and
            // two to view tables. Each key gets its own navigation pair, and the unsuffixed and
            // "1" names must stay paired with the same key on both ends.
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .ToTable("tqqsqlviewjoincolumn")
                .HasKey(v => v.SQLViewJoinColumnId);
            // The left table column goes through LeftTableColumnId into the table column's
            // tqqsqlviewjoincolumns, and the right side below uses the "1" pair with
            // RightTableColumnId.
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .HasOptional(e => e.tqqtablecolumn)
                .WithMany(lt => lt.tqqsqlviewjoincolumns)
                .HasForeignKey(e => e.LeftTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .HasOptional(e => e.tqqtablecolumn1)
                .WithMany(rt => rt.tqqsqlviewjoincolumns1)
                .HasForeignKey(e => e.RightTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .HasRequired(e => e.tqqjointype)
                .WithMany(jt => jt.tqqsqlviewjoincolumns)
                .HasForeignKey(e => e.JoinTypeId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .HasRequired(e => e.tqqsqlview)
                .WithMany(v => v.tqqsqlviewjoincolumns)
                .HasForeignKey(e => e.SQLViewId).WillCascadeOnDelete(false);
            // The view tables follow the same pattern: LeftViewTableId uses tqqsqlviewjoincolumns
            // and RightViewTableId uses tqqsqlviewjoincolumns1. Swapping a pair here without
            // changing its mirror would attach left-side rows to the right-side collection.
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .HasOptional(e => e.tqqsqlviewtable)
                .WithMany(lv => lv.tqqsqlviewjoincolumns)
                .HasForeignKey(e => e.LeftViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewjoincolumn>()
                .HasOptional(e => e.tqqsqlviewtable1)
                .WithMany(rv => rv.tqqsqlviewjoincolumns1)
                .HasForeignKey(e => e.RightViewTableId).WillCascadeOnDelete(false);

            // A view table places one table into one view and is the optional anchor for that
            // view's columns, conditions and both sides of its joins.
            modelBuilder.Entity<tqqsqlviewtable>()
                .ToTable("tqqsqlviewtable")
                .HasKey(v => v.SQLViewTableId);
            modelBuilder.Entity<tqqsqlviewtable>()
                .HasRequired(t => t.tqqsqlview)
                .WithMany(v => v.tqqsqlviewtables)
                .HasForeignKey(t => t.SQLViewId).WillCascadeOnDelete(false);
            // TableId is required, so a table that appears in any view cannot be deleted until
            // those view-table rows are gone.
            modelBuilder.Entity<tqqsqlviewtable>()
                .HasRequired(t => t.tqqtable)
                .WithMany(t => t.tqqsqlviewtables)
                .HasForeignKey(t => t.TableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewtable>()
                .HasMany(t => t.tqqsqlviewcolumns)
                .WithOptional(v => v.tqqsqlviewtable)
                .HasForeignKey(t => t.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewtable>()
                .HasMany(t => t.tqqsqlviewconditions)
                .WithOptional(vt => vt.tqqsqlviewtable)
                .HasForeignKey(t => t.SQLViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewtable>()
                .HasMany(t => t.tqqsqlviewjoincolumns)
                .WithOptional(v => v.tqqsqlviewtable)
                .HasForeignKey(t => t.LeftViewTableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlviewtable>()
                .HasMany(t => t.tqqsqlviewjoincolumns1)
                .WithOptional(v => v.tqqsqlviewtable1)
                .HasForeignKey(t => t.RightViewTableId).WillCascadeOnDelete(false);

            // The entity type name has no trailing "s", but the table does, so this explicit name
            // is what connects the two.
            modelBuilder.Entity<tqqstatu>()
                .ToTable("tqqstatus")
                .HasKey(v => v.StatusId);
            modelBuilder.Entity<tqqstatu>()
                .HasMany(s => s.tqqsqlexecs)
                .WithOptional(e => e.tqqstatu)
                .HasForeignKey(e => e.StatusId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqstatu>()
                .HasMany(s => s.tqqsqlviews)
                .WithOptional(v => v.tqqstatu)
                .HasForeignKey(v => v.StatusId).WillCascadeOnDelete(false);

            // Tables belong to a required database and own their columns. Views reach them only
            // through view-table rows.
            modelBuilder.Entity<tqqtable>()
                .ToTable("tqqtable")
                .HasKey(v => v.TableId);
            modelBuilder.Entity<tqqtable>()
                .HasMany(s => s.tqqsqlviewtables)
                .WithRequired(v => v.tqqtable)
                .HasForeignKey(v => v.TableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtable>()
                .HasMany(s => s.tqqtablecolumns)
                .WithRequired(v => v.tqqtable)
                .HasForeignKey(v => v.TableId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtable>()
                .HasRequired(t => t.tqqdatabase)
                .WithMany(v => v.tqqtables)
                .HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);

            // Table columns are referenced optionally from four places: view columns, view
            // conditions, and the left and right ends of join columns. Deleting a column nulls
            // those foreign keys only on dependents the context is tracking.
            modelBuilder.Entity<tqqtablecolumn>()
                .ToTable("tqqtablecolumn")
                .HasKey(v => v.TableColumnId);
            modelBuilder.Entity<tqqtablecolumn>()
                .HasMany(s => s.tqqsqlviewcolumns)
                .WithOptional(v => v.tqqtablecolumn)
                .HasForeignKey(v => v.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtablecolumn>()
                .HasMany(s => s.tqqsqlviewconditions)
                .WithOptional(v => v.tqqtablecolumn)
                .HasForeignKey(v => v.TableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtablecolumn>()
                .HasMany(s => s.tqqsqlviewjoincolumns)
                .WithOptional(v => v.tqqtablecolumn)
                .HasForeignKey(v => v.LeftTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtablecolumn>()
                .HasMany(s => s.tqqsqlviewjoincolumns1)
                .WithOptional(v => v.tqqtablecolumn1)
                .HasForeignKey(v => v.RightTableColumnId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtablecolumn>()
                .HasRequired(t => t.tqqtable)
                .WithMany(v => v.tqqtablecolumns)
                .HasForeignKey(t => t.TableId).WillCascadeOnDelete(false);

            // The key is QuickQueryTypeKey rather than an Id column, and the same name is used as
            // the foreign key on execs and on the per-database links.
            modelBuilder.Entity<tqqtypequery>()
                .ToTable("tqqtypequery")
                .HasKey(v => v.QuickQueryTypeKey);
            modelBuilder.Entity<tqqtypequery>()
                .HasMany(s => s.tqqsqlexecs)
                .WithRequired(v => v.tqqtypequery)
                .HasForeignKey(v => v.QuickQueryTypeKey).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtypequery>()
                .HasMany(s => s.tqqtypequerybydatabases)
                .WithRequired(v => v.tqqtypequery)
                .HasForeignKey(v => v.QuickQueryTypeKey).WillCascadeOnDelete(false);

            // The composite key limits each query type to at most one link row per database. The
            // key order, DatabaseId then QuickQueryTypeKey, is also the order Find takes.
            modelBuilder.Entity<tqqtypequerybydatabase>()
                .ToTable("tqqtypequerybydatabase")
                .HasKey(v => new { v.DatabaseId, v.QuickQueryTypeKey });
            modelBuilder.Entity<tqqtypequerybydatabase>().Property(c => c.DatabaseId).HasColumnOrder(0);
            modelBuilder.Entity<tqqtypequerybydatabase>().Property(c => c.QuickQueryTypeKey).HasColumnOrder(1);
            modelBuilder.Entity<tqqtypequerybydatabase>()
                .HasRequired(t => t.tqqdatabase)
                .WithMany(v => v.tqqtypequerybydatabases)
                .HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqtypequerybydatabase>()
                .HasRequired(t => t.tqqtypequery)
                .WithMany(v => v.tqqtypequerybydatabases)
                .HasForeignKey(t => t.QuickQueryTypeKey).WillCascadeOnDelete(false);


            // The SQL types are a lookup that every exec must reference through SQLTypeKey.
            modelBuilder.Entity<tqqtypesql>()
                .ToTable("tqqtypesql")
                .HasKey(v => v.SQLTypeKey);
            modelBuilder.Entity<tqqtypesql>()
                .HasMany(s => s.tqqsqlexecs)
                .WithRequired(v => v.tqqtypesql)
                .HasForeignKey(v => v.SQLTypeKey).WillCascadeOnDelete(false);

            // Unlike the user-role table, the user-database link has its own UserDatabaseId key.
            // The model therefore does not stop the same user being linked to the same database
            // more than once.
            modelBuilder.Entity<tqquserdatabase>()
                .ToTable("tqquserdatabase")
                .HasKey(v => v.UserDatabaseId);
            modelBuilder.Entity<tqquserdatabase>()
                .HasRequired(t => t.tqqaspnetuser)
                .WithMany(v => v.tqquserdatabases)
                .HasForeignKey(t => t.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqquserdatabase>()
                .HasRequired(t => t.tqqdatabase)
                .WithMany(v => v.tqquserdatabases)
                .HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            // Both parents of an audit row are optional, so a row may carry a null UserId, a null
            // DatabaseId or both.
            modelBuilder.Entity<tqqauditlog>()
                .ToTable("tqqauditlog")
                .HasKey(v => v.AuditId);
            modelBuilder.Entity<tqqauditlog>()
                .HasOptional(t => t.tqqaspnetuser)
                .WithMany(v => v.tqqauditlogs)
                .HasForeignKey(t => t.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqauditlog>()
                .HasOptional(t => t.tqqdatabase)
                .WithMany(v => v.tqqauditlogs)
                .HasForeignKey(t => t.DatabaseId).WillCascadeOnDelete(false);
            // SQL functions are the principal for their parameters, syntax rows, relations and
            // category tags, all required, and are referenced optionally by view columns, creator
            // columns, view conditions and static wheres. A function cannot be deleted while any
            // of those still point at it.
            modelBuilder.Entity<tqqsqlfunction>()
                .ToTable("tqqsqlfunction")
                .HasKey(f => f.FunctionId);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlfunctionrelations)
                .WithRequired(fr => fr.tqqsqlfunction)
                .HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlfunctionparameters)
                .WithRequired(tc => tc.tqqsqlfunction)
                .HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlfunctionsyntaxs)
                .WithRequired(tc => tc.tqqsqlfunction)
                .HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlviewcolumns)
                .WithOptional(tc => tc.tqqsqlfunction)
                .HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlcreatorcolumns)
                .WithOptional(tc => tc.tqqsqlfunction)
                .HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlviewconditions)
                .WithOptional(tc => tc.tqqsqlfunction)
                .HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlcreatorstaticwheres)
                .WithOptional(tc => tc.tqqsqlfunction)
                .HasForeignKey(tc => tc.FunctionId).WillCascadeOnDelete(false);
            // The cascade setting for this link is set on the category-tag side below, so the two
            // declarations together still describe a single association with cascade off.
            modelBuilder.Entity<tqqsqlfunction>()
                .HasMany(f => f.tqqsqlfunctioncattags)
                .WithRequired(ct => ct.tqqsqlfunction)
                .HasForeignKey(ct => ct.FunctionId);
            // Parameters and syntax rows each have their own key and must name an existing
            // function through FunctionId.
            modelBuilder.Entity<tqqsqlfunctionparameter>()
                .ToTable("tqqsqlfunctionparameter")
                .HasKey(fr => fr.ParameterId);
            modelBuilder.Entity<tqqsqlfunctionparameter>()
                .HasRequired(fr => fr.tqqsqlfunction)
                .WithMany(f => f.tqqsqlfunctionparameters)
                .HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunctionsyntax>()
                .ToTable("tqqsqlfunctionsyntax")
                .HasKey(fr => fr.SyntaxId);
            modelBuilder.Entity<tqqsqlfunctionsyntax>()
                .HasRequired(fr => fr.tqqsqlfunction)
                .WithMany(f => f.tqqsqlfunctionsyntaxs)
                .HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            // A relation always names a function and may also name a view, an exec, or neither.
            modelBuilder.Entity<tqqsqlfunctionrelation>()
                .ToTable("tqqsqlfunctionrelation")
                .HasKey(fr => fr.RelationId);
            modelBuilder.Entity<tqqsqlfunctionrelation>()
                .HasRequired(fr => fr.tqqsqlfunction)
                .WithMany(f => f.tqqsqlfunctionrelations)
                .HasForeignKey(fr => fr.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunctionrelation>()
                .HasOptional(fr => fr.tqqsqlview)
                .WithMany(sv => sv.tqqsqlfunctionrelations)
                .HasForeignKey(fr => fr.SQLViewId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunctionrelation>()
                .HasOptional(fr => fr.tqqsqlexec)
                .WithMany(tc => tc.tqqsqlfunctionrelations)
                .HasForeignKey(fr => fr.SQLExecId).WillCascadeOnDelete(false);
            // Categories link to functions only through category-tag rows, so this many-to-many
            // pairing is an explicit entity rather than a hidden join table.
            modelBuilder.Entity<tqqsqlfunctioncategory>()
                .ToTable("tqqsqlfunctioncategory")
                .HasKey(c => c.FunctionCategoryId);
            modelBuilder.Entity<tqqsqlfunctioncategory>()
                .HasMany(c => c.tqqsqlfunctioncattags)
                .WithRequired(ct => ct.tqqsqlfunctioncategory)
                .HasForeignKey(ct => ct.FunctionCategoryId).WillCascadeOnDelete(false);
            // Each tag row has its own Id and requires both a function and a category. The model
            // does not make a (FunctionId, FunctionCategoryId) pair unique.
            modelBuilder.Entity<tqqsqlfunctioncattag>()
                .ToTable("tqqsqlfunctioncattag")
                .HasKey(ct => ct.Id);
            modelBuilder.Entity<tqqsqlfunctioncattag>()
                .HasRequired(ct => ct.tqqsqlfunction)
                .WithMany(f => f.tqqsqlfunctioncattags)
                .HasForeignKey(ct => ct.FunctionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<tqqsqlfunctioncattag>()
                .HasRequired(ct => ct.tqqsqlfunctioncategory)
                .WithMany(c => c.tqqsqlfunctioncattags)
                .HasForeignKey(ct => ct.FunctionCategoryId).WillCascadeOnDelete(false);

        }

        /// <summary>
        /// Returns a new context built from the named connection string but typed only as
        /// IDisposable. The caller owns it, must dispose it, and has to cast it back to reach the
        /// DbSets.
        /// </summary>
        internal static IDisposable Create()
        {
            return new MySQLEQQueryEntities();
        }

        /// <summary>
        /// EF6 fills each DbSet property that has a public setter when the context is constructed.
        /// Declaring them virtual lets a subclass or test double replace them.
        /// </summary>
        public virtual DbSet<tqqaspnetrole> tqqaspnetroles { get; set; }
        public virtual DbSet<tqqaspnetuserclaim> tqqaspnetuserclaims { get; set; }
        public virtual DbSet<tqqaspnetuserlogin> tqqaspnetuserlogins { get; set; }
        public virtual DbSet<tqqaspnetuserrole> tqqaspnetuserroles { get; set; }
        public virtual DbSet<tqqaspnetuserroletemplate> tqqaspnetuserroletemplates { get; set; }
        public virtual DbSet<tqqaspnetuser> tqqaspnetusers { get; set; }
        public virtual DbSet<tqqconditiondatatype> tqqconditiondatatypes { get; set; }
        public virtual DbSet<tqqconditiontype> tqqconditiontypes { get; set; }
        /// <summary>
        /// Types like this one have a DbSet but no fluent configuration above, so their table name
        /// and key come from EF's default conventions rather than an explicit ToTable and HasKey.
        /// </summary>
        public virtual DbSet<tqqcontrol> tqqcontrols { get; set; }
        public virtual DbSet<tqqdatabase> tqqdatabases { get; set; }
        public virtual DbSet<tqqdefaultpasswordsetting> tqqdefaultpasswordsettings { get; set; }
        public virtual DbSet<tqqjointype> tqqjointypes { get; set; }
        public virtual DbSet<tqqloginhistory> tqqloginhistories { get; set; }
        public virtual DbSet<tqqnonexceldatatype> tqqnonexceldatatypes { get; set; }
        public virtual DbSet<tqqpermission> tqqpermissions { get; set; }
        public virtual DbSet<tqqsecurityoption> tqqsecurityoptions { get; set; }
        public virtual DbSet<tqqsqlcreatorcolumn> tqqsqlcreatorcolumns { get; set; }
        public virtual DbSet<tqqsqlcreatorparam> tqqsqlcreatorparams { get; set; }
        public virtual DbSet<tqqsqlcreatorsortby> tqqsqlcreatorsortbies { get; set; }
        public virtual DbSet<tqqsqlcreatorstaticwhere> tqqsqlcreatorstaticwheres { get; set; }
        public virtual DbSet<tqqsqldatatype> tqqsqldatatypes { get; set; }
        public virtual DbSet<tqqsqlexec> tqqsqlexecs { get; set; }
        public virtual DbSet<tqqsqlexecparam> tqqsqlexecparams { get; set; }
        public virtual DbSet<tqqsqlview> tqqsqlviews { get; set; }
        public virtual DbSet<tqqsqlviewcolumn> tqqsqlviewcolumns { get; set; }
        public virtual DbSet<tqqsqlviewcondition> tqqsqlviewconditions { get; set; }
        public virtual DbSet<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns { get; set; }
        public virtual DbSet<tqqsqlviewtable> tqqsqlviewtables { get; set; }
        public virtual DbSet<tqqstatu> tqqstatus { get; set; }
        public virtual DbSet<tqqtable> tqqtables { get; set; }
        public virtual DbSet<tqqtablecolumn> tqqtablecolumns { get; set; }
        public virtual DbSet<tqqtypequery> tqqtypequeries { get; set; }
        public virtual DbSet<tqqtypesql> tqqtypesqls { get; set; }
        public virtual DbSet<tqquserdatabase> tqquserdatabases { get; set; }
        /// <summary>
        /// These sets are not virtual, so unlike the ones above they cannot be overridden in a
        /// subclass or mocked by overriding. EF still initializes them the same way.
        /// </summary>
        public DbSet<tqqtypequerybydatabase> tqqtypequerybydatabases { get; set; }
        public DbSet<tqqauditlog> tqqauditlogs { get; set; }
        public DbSet<tqqsqlfunction> tqqsqlfunctions { get; set; }
        public DbSet<tqqsqlfunctionparameter> tqqsqlfunctionparameters { get; set; }
        public DbSet<tqqsqlfunctionsyntax> tqqsqlfunctionsyntaxs { get; set; }
        public DbSet<tqqsqlfunctionrelation> tqqsqlfunctionrelations { get; set; }
        public DbSet<tqqsqlfunctioncategory> tqqsqlfunctioncategorys { get; set; }
        public DbSet<tqqsqlfunctioncattag> tqqsqlfunctioncattags { get; set; }
    }
}
