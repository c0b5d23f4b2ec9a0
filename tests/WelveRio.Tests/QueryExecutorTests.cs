// The IQueryExecutor of the site's registrations (UnityWebActivator.RegisterTypes, on a fresh container: disposing a
// test HttpServer disposes the site's own one) running the seeded saved query "Customer Orders" of EQQuery
// (scripts/setup-db.sh), as the query-running repositories call it.
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Unity;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.Repository;
using WelveRio.RepositoryHelpers;
using Xunit;

namespace WelveRio.Tests
{
    public class QueryExecutorTests
    {
        /// <summary>
        /// Property names are kept exactly as the result's column names, order_id and
        /// customer_name, because these are the names the rows are read back by.
        /// </summary>
        public class OrderRow
        {
            public int order_id { get; set; }
            public string customer_name { get; set; }
        }

        /// <summary>
        /// One container is built once for the class and shared by every test in it; the tests only
        /// resolve from it.
        /// </summary>
        private static readonly IUnityContainer Container = UnityWebActivator.RegisterTypes(new UnityContainer());

        [Fact]
        public void ExecutorOfTheSystemDatabaseRunsTheSavedQueryFunctionOnPostgreSql()
        {
            // SystemDatabaseServerType is PostgreSQL (the default, as in Web.config)
            var executor = Container.Resolve<IQueryExecutor>();
            // Resolving the interface gives the PostgreSQL executor, so the call below goes
            // through the PostgreSQL path.
            Assert.IsType<QueryExecutorPostgreSQL>(executor);

            // The arguments are passed as the strings "1" and "2" plus false, and the function
            // yields one JSON text row, which Single() requires.
            var json = executor.ExecuteStoredProcedure<string>(
                "SELECT * FROM public.\"pQQ_Customer_Orders_EQQDemo\"(@p0,@p1,@p2)", "1", "2", false).Single();

            var page = JObject.Parse(json);
            // For arguments "1" and "2" the page holds orders 2 and 3, and with false as the third
            // argument Count comes back as JSON null.
            Assert.Equal(new[] { 2, 3 }, page["Result"].Select(r => (int)r["order_id"]));
            Assert.Equal(JTokenType.Null, page["Count"].Type);
        }

        [Fact]
        public void MySqlExecutorRunsTheSavedQueryProcedure()
        {
            // The MySQL executor is resolved by its concrete type because the interface maps to
            // the PostgreSQL one here.
            var executor = Container.Resolve<QueryExecutorMySQL>();

            var rows = executor.ExecuteStoredProcedure<OrderRow>("CALL pQQ_Customer_Orders_EQQDemo(@p0, @p1)", "-1", "2");

            Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.order_id));
            // The first row is order 1, so the row order from the procedure is relied on.
            Assert.Equal("Alder Trading", rows[0].customer_name);
        }

        [Fact]
        public void QueryDetailOfTheSavedQueryIsMappedFromItsEntity()
        {
            // The mapping setup must run before GetQueryDetailAsync, which maps the stored entity
            // to the detail.
            AutoMapperConfig.Initialize(); // as the site's start does
            // The cast is needed because GetQueryDetailAsync is called on UseQueryRepositoryBase,
            // not on the factory's return type.
            var repository = (UseQueryRepositoryBase)Container.Resolve<IRepositoryResolveFactory>().ResolveUseQueryRepository();

            // The result is used directly, without awaiting, and its ProcName is read.
            var detail = repository.GetQueryDetailAsync(1, AccountHarness.AdminId);

            Assert.Equal("pQQ_Customer_Orders_EQQDemo", detail.ProcName);
        }

        [Fact]
        public void PostgreSqlParameterValuesKeepTheirDecimalPointUnderACommaCulture()
        {
            var helper = Container.Resolve<IManageQueryRepositoryPostgreSQLHelper>();
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so culture-dependent parsing of "2.5" would not
            // give 2.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5m, helper.GetNpgsqlDbTypeAndValue("numeric", "2.5")["Value"]);
                // Array input is split on commas, so the comma cannot also serve as the decimal
                // separator for the elements.
                Assert.Equal(new[] { 1.5, 0.25 }, helper.GetNpgsqlDbTypeAndValue("double precision[]", "1.5,0.25")["Value"]);
            }
            finally
            {
                // The saved culture is restored even if an assertion fails, so later tests on this
                // thread keep it.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
