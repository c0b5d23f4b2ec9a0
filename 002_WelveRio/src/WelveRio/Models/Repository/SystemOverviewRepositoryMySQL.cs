/*
 * Counts stored SQL views and stored queries by status through a MySQL-backed context, and pairs
 * those counts with the active-item limits read from the machine's license. Each public override
 * delegates to a private worker. The worker opens its own context from the injected factory and
 * rejects callers who are not matching, unlocked users. It then counts active non-EQQDemo items
 * across all databases, optionally narrows to one database's catalog and schema, and counts per
 * status. The system overview joins the view and query logic of the other two into one response,
 * and calls share nothing beyond the factory.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Linq;


namespace WelveRio.Models.Repository
{
    public class SystemOverviewRepositoryMySQL : SystemOverviewRepositoryBase
    {
        /// <summary>
        /// Factory for contexts; every worker creates its own context and disposes it at the end of
        /// its using block, so no context outlives a call.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;

        public SystemOverviewRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
        }

        /// <summary>
        /// The catch only rethrows with a bare throw, so callers see the worker's result or
        /// exception with its original stack trace.
        /// </summary>
        public override GetSystemOverviewViewModel GetSystemOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                return GetSystemOverviewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetViewOverviewViewModel GetViewOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                
                return GetViewOverviewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetQueryOverviewViewModel GetQueryOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {

                return GetQueryOverviewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetQueryOverviewViewModel GetQueryOverviewMySQL(CommonEQQRequestModel model, string userId)
        {
            // All counts must run inside this block, because the queries are deferred and would
            // fail once the context is disposed.
            using (MySQLEQQueryEntities dbContext = _mySQLEQQDbContext.Create())
            {
                // The user row only gates the call: a row with LockoutEnabled set is rejected the
                // same way as a missing id.
                var user = dbContext.tqqaspnetusers
                    .Where(e => e.Id == userId && !e.LockoutEnabled)
                    .FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var response = new GetQueryOverviewViewModel();

                var eqqLicense = LicenseHelper.GetLicenseOfMachine();

                // Nothing runs yet; later Where calls compose onto this query and each Count sends
                // its own request.
                var queries = dbContext.tqqsqlexecs.AsQueryable();

                // Taken before the database filter, so it always spans every catalog: with
                // DatabaseId 7 it still counts active queries in all catalogs except EQQDemo.
                response.TotalActiveQueriesWithoutEQQDemo = queries.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();

                // A DatabaseId of 0 means no narrowing, so every query row feeds the totals below.
                if (model.DatabaseId != 0)
                {
                    var targetDatabase = dbContext.tqqdatabases
                        .Where(e => e.DatabaseId == model.DatabaseId)
                        .FirstOrDefault();

                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                    // Rows must match both catalog and schema of the chosen database row; a row in
                    // that catalog under another schema is left out.
                    queries = queries.Where(q => q.SQLCatalog == targetDatabase.Database && q.SQLSchema == targetDatabase.Schema);
                }

                // AsEnumerable makes Count run in memory over the fetched rows instead of as a SQL
                // count.
                response.TotalQueries = queries.AsEnumerable().Count();
                // Each status bucket filters the already narrowed query; a row whose StatusId is
                // none of these six statuses counts in TotalQueries but in no bucket, so the
                // buckets can sum to less than the total.
                response.TotalInProcessQueries = queries.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedQueries = queries.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // int.Parse throws if the license value is not an integer string, and because it
                // runs last, the counts already gathered are lost with that exception.
                response.ActiveQueryLimit = int.Parse(eqqLicense.ProductFeatures.Get("eqq-active-query"));
                return response;
            }
        }

        private GetViewOverviewViewModel GetViewOverviewMySQL(CommonEQQRequestModel model, string userId)
        {
            // Same flow as the query overview, applied to the views table: user gate, license
            // read, demo-excluded active count, optional narrowing, then per-status counts.
            using (MySQLEQQueryEntities dbContext = _mySQLEQQDbContext.Create())
            {
                var user = dbContext.tqqaspnetusers
                    .Where(e => e.Id == userId && !e.LockoutEnabled)
                    .FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var response = new GetViewOverviewViewModel();

                var eqqLicense = LicenseHelper.GetLicenseOfMachine();

                var views = dbContext.tqqsqlviews.AsQueryable();

                // Computed before narrowing, so it ignores DatabaseId and always covers every
                // catalog except EQQDemo.
                response.TotalActiveViewsWithoutEQQDemo = views.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();

                if (model.DatabaseId != 0)
                {
                    var targetDatabase = dbContext.tqqdatabases
                        .Where(e => e.DatabaseId == model.DatabaseId)
                        .FirstOrDefault();

                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                    // Both catalog and schema must match the database row, the same rule used for
                    // queries.
                    views = views.Where(v => v.SQLCatalog == targetDatabase.Database && v.SQLSchema == targetDatabase.Schema);
                }

                // Like the query counts, each line fetches the matching rows and counts them in
                // memory, one request per total.
                response.TotalViews = views.AsEnumerable().Count();
                response.TotalInProcessViews = views.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedViews = views.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedViews = views.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveViews = views.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveViews = views.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidViews = views.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // The view limit comes from a separate license feature key than the query limit; a
                // non-numeric value throws here and discards the counts.
                response.ActiveViewLimit = int.Parse(eqqLicense.ProductFeatures.Get("eqq-active-view"));

                return response;
            }

        }

        private GetSystemOverviewViewModel GetSystemOverviewMySQL(CommonEQQRequestModel model, string userId)
        {
            // One context serves both views and queries, so all fourteen counts and both filters
            // run against the same connection scope.
            using (MySQLEQQueryEntities dbContext = _mySQLEQQDbContext.Create())
            {
                var user = dbContext.tqqaspnetusers
                    .Where(e => e.Id == userId && !e.LockoutEnabled)
                    .FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var response = new GetSystemOverviewViewModel();

                var eqqLicense = LicenseHelper.GetLicenseOfMachine();

                var views = dbContext.tqqsqlviews.AsQueryable();

                var queries = dbContext.tqqsqlexecs.AsQueryable();

                // Both demo-excluded active counts are taken before any narrowing, so they stay
                // system-wide even when a DatabaseId is given.
                response.TotalActiveViewsWithoutEQQDemo = views.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                response.TotalActiveQueriesWithoutEQQDemo = queries.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();

                if (model.DatabaseId != 0)
                {
                    // A single lookup supplies the catalog and schema used to narrow both the
                    // views and the queries.
                    var targetDatabase = dbContext.tqqdatabases
                        .Where(e => e.DatabaseId == model.DatabaseId)
                        .FirstOrDefault();                

                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                    // Views and queries are narrowed with the same target, so both halves of the
                    // response describe the same database.
                    views = views.Where(v => v.SQLCatalog == targetDatabase.Database && v.SQLSchema == targetDatabase.Schema);
                    queries = queries.Where(q => q.SQLCatalog == targetDatabase.Database && q.SQLSchema == targetDatabase.Schema);
                }

                response.TotalViews = views.AsEnumerable().Count();
                response.TotalInProcessViews = views.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedViews = views.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedViews = views.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveViews = views.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveViews = views.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidViews = views.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // The view limit is parsed before the query counts run, so a bad view limit value
                // aborts the call before any query is counted.
                response.ActiveViewLimit = int.Parse(eqqLicense.ProductFeatures.Get("eqq-active-view"));

                response.TotalQueries = queries.AsEnumerable().Count();
                response.TotalInProcessQueries = queries.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedQueries = queries.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidQueries = queries.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // The query limit is parsed last; if it fails, all the view and query counts
                // already gathered are discarded.
                response.ActiveQueryLimit = int.Parse(eqqLicense.ProductFeatures.Get("eqq-active-query"));
                return response;
            }

        }
    }
}
