// Stand-in for the EF6 provider services of MySql.Data.EntityFramework (MySql.Data.MySqlClient) and
// EntityFramework6.Npgsql (Npgsql): SQL generation is handed to EF's SqlProviderServices, the text is rewritten
// by SqlDialect and runs through the served MySql.Data / Npgsql ADO.NET providers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Runtime.CompilerServices;
using MySql.Data.MySqlClient;
using Npgsql;

namespace EntityFramework6.Providers
{
    public abstract class StandInProviderServices : DbProviderServices
    {
        private const string ManifestToken = "2012";

        private static readonly ConditionalWeakTable<MetadataWorkspace, ISet<string>[]> ColumnKinds =
            new ConditionalWeakTable<MetadataWorkspace, ISet<string>[]>();

        internal abstract DbProviderFactory Factory { get; }
        internal abstract SqlDialect Dialect { get; }

        /// <summary>
        /// The same token is returned for every connection, and the connection is never opened. The
        /// MySQL and Npgsql providers instead derive the token from the server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            SqlProviderServices.Instance.GetProviderManifest(ManifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            if (commandTree is DbQueryCommandTree query)
            {
                var rewritten = query.Query.Accept(new ConcatRewriter());
                if (rewritten != query.Query)
                    commandTree = new DbQueryCommandTree(query.MetadataWorkspace, query.DataSpace, rewritten, false, query.UseDatabaseNullSemantics);
            }
            var definition = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree);
            using (var sqlCommand = definition.CreateCommand())
            {
                var kinds = ColumnKinds.GetValue(commandTree.MetadataWorkspace, StoreColumnKinds);
                string text = Dialect.Rewrite(sqlCommand.CommandText, kinds[0], kinds[1]);
                var parameters = sqlCommand.Parameters.Cast<DbParameter>()
                    .Select(p => new ParameterPrototype(p)).ToArray();
                return new StandInCommandDefinition(Factory, text, sqlCommand.CommandType, parameters, ResultTypes(commandTree));
            }
        }

        /// <summary>EF's default initializer asks this first; a connection that opens answers yes, a failing one shows its own error.</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // Opening is the only check made here. The MySQL and Npgsql providers look the
            // database up in the server catalog and answer false when it is absent, which lets
            // EF's initializer create it.
            if (connection.State == ConnectionState.Open) return true;
            connection.Open();
            connection.Close();
            return true;
        }

        /// <summary>[0]: column names the store model types as bit; [1]: column names typed otherwise.</summary>
        private static ISet<string>[] StoreColumnKinds(MetadataWorkspace workspace)
        {
            var booleans = new HashSet<string>();
            var others = new HashSet<string>();
            if (workspace.TryGetItemCollection(DataSpace.SSpace, out _))
            {
                foreach (var property in workspace.GetItems<EntityType>(DataSpace.SSpace).SelectMany(e => e.Properties))
                    (property.TypeUsage.EdmType.Name == "bit" ? booleans : others).Add(property.Name);
            }
            return new ISet<string>[] { booleans, others };
        }

        /// <summary>The CLR type EF reads for each result column, by column name.</summary>
        private static Dictionary<string, Type> ResultTypes(DbCommandTree tree)
        {
            EdmType row = null;
            if (tree is DbQueryCommandTree query && query.Query.ResultType.EdmType is CollectionType collection)
                row = collection.TypeUsage.EdmType;
            else if (tree is DbInsertCommandTree insert && insert.Returning != null)
                row = insert.Returning.ResultType.EdmType;
            else if (tree is DbUpdateCommandTree update && update.Returning != null)
                row = update.Returning.ResultType.EdmType;
            var types = new Dictionary<string, Type>();
            if (row is RowType rowType)
            {
                foreach (var property in rowType.Properties)
                {
                    if (property.TypeUsage.EdmType is PrimitiveType primitive)
                        types[property.Name] = primitive.ClrEquivalentType;
                }
            }
            return types;
        }
    }

    /// <summary>
    /// T-SQL concatenates strings with "+", which is numeric addition in MySQL and undefined for text in PostgreSQL:
    /// the canonical Edm.Concat becomes a call of the built-in concat(a, b) that both servers have.
    /// </summary>
    internal sealed class ConcatRewriter : DefaultExpressionVisitor
    {
        public override DbExpression Visit(DbFunctionExpression expression)
        {
            var visited = base.Visit(expression);
            if (!(visited is DbFunctionExpression call) || call.Function.NamespaceName != "Edm" || call.Function.Name != "Concat")
                return visited;
            var payload = new EdmFunctionPayload
            {
                IsBuiltIn = true,
                IsComposable = true,
                ReturnParameters = new[] { FunctionParameter.Create("ReturnValue", call.ResultType.EdmType, ParameterMode.ReturnValue) },
                Parameters = call.Arguments.Select((a, i) => FunctionParameter.Create("p" + i, a.ResultType.EdmType, ParameterMode.In)).ToArray(),
            };
            // lower case: the SQL Server generator would write its own "CONCAT" store function as "+"
            return EdmFunction.Create("concat", "SqlServer", DataSpace.SSpace, payload, null).Invoke(call.Arguments);
        }
    }

    public sealed class MySqlProviderServices : StandInProviderServices
    {
        public const string ProviderInvariantName = "MySql.Data.MySqlClient";
        public static readonly MySqlProviderServices Instance = new MySqlProviderServices();
        internal override DbProviderFactory Factory => MySqlClientFactory.Instance;
        internal override SqlDialect Dialect => MySqlDialect.Instance;
    }

    public sealed class NpgsqlProviderServices : StandInProviderServices
    {
        public const string ProviderInvariantName = "Npgsql";
        public static readonly NpgsqlProviderServices Instance = new NpgsqlProviderServices();
        internal override DbProviderFactory Factory => NpgsqlFactory.Instance;
        internal override SqlDialect Dialect => PostgreSqlDialect.Instance;
    }

    /// <summary>What the SQL Server generator put into a parameter, to be made again as a MySQL/Npgsql parameter.</summary>
    internal sealed class ParameterPrototype
    {
        private readonly string name;
        private readonly DbType dbType;
        private readonly ParameterDirection direction;
        private readonly bool isNullable;
        private readonly object value;

        public ParameterPrototype(DbParameter p)
        {
            name = p.ParameterName;
            dbType = MapDbType(p.DbType);
            direction = p.Direction;
            isNullable = p.IsNullable;
            value = p.Value;
        }

        public DbParameter Create(DbProviderFactory factory)
        {
            var p = factory.CreateParameter();
            p.ParameterName = name;
            p.DbType = dbType;
            p.Direction = direction;
            p.IsNullable = isNullable;
            p.Value = value ?? DBNull.Value;
            return p;
        }

        private static DbType MapDbType(DbType t)
        {
            switch (t)
            {
                case DbType.DateTime2: return DbType.DateTime;
                case DbType.AnsiString: case DbType.AnsiStringFixedLength: case DbType.StringFixedLength: return DbType.String;
                case DbType.Currency: return DbType.Decimal;
                default: return t;
            }
        }
    }

    internal sealed class StandInCommandDefinition : DbCommandDefinition
    {
        private readonly DbProviderFactory factory;
        private readonly string text;
        private readonly CommandType commandType;
        private readonly ParameterPrototype[] parameters;
        private readonly Dictionary<string, Type> resultTypes;

        public StandInCommandDefinition(DbProviderFactory factory, string text, CommandType commandType,
            ParameterPrototype[] parameters, Dictionary<string, Type> resultTypes)
        {
            this.factory = factory;
            this.text = text;
            this.commandType = commandType;
            this.parameters = parameters;
            this.resultTypes = resultTypes;
        }

        public override DbCommand CreateCommand()
        {
            var command = factory.CreateCommand();
            command.CommandText = text;
            command.CommandType = commandType;
            foreach (var p in parameters) command.Parameters.Add(p.Create(factory));
            return new StandInCommand(command, resultTypes);
        }
    }
}
