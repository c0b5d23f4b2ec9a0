/*
 * Counts the stored views and queries in a SQL Server database by status for overview screens, and
 * pairs each set of counts with a limit read from the machine's license. Each public override
 * passes the request to a private worker. The worker opens its own context from the injected
 * factory and checks that the user exists and has LockoutEnabled set to false. It then counts rows
 * in tQQSQLViews, tQQSQLExecs or both. A nonzero DatabaseId limits most counts to one catalog and
 * schema, while zero counts across every database.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// SQL Server version of the overview repository; its only state is the context factory, so
    /// separate calls share no context.
    /// </summary>
    public class SystemOverviewRepositoryMSSQL : SystemOverviewRepositoryBase
    {
        /// <summary>
        /// Factory whose Create() returns a new entities context; each worker disposes the context
        /// it opens through a using block.
        /// </summary>
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;

        public SystemOverviewRepositoryMSSQL(ISQLServerEQQDbContext sQLServerEQQDbContext) {
            this._sQLServerEQQDbContext = sQLServerEQQDbContext;
        }

        /// <summary>
        /// The bare throw rethrows unchanged, so callers receive the worker's exceptions (unknown
        /// user, unknown database, license parse errors) with their original stack trace.
        /// </summary>
        public override GetSystemOverviewViewModel GetSystemOverview(CommonEQQRequestModel model, string userId) {
            try
            {
                return GetSystemOverviewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Passes through to GetViewOverviewMSSQL and rethrows any failure unchanged, like
        /// GetSystemOverview.
        /// </summary>
        public override GetViewOverviewViewModel GetViewOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                return GetViewOverviewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Passes through to GetQueryOverviewMSSQL and rethrows any failure unchanged.
        /// </summary>
        public override GetQueryOverviewViewModel GetQueryOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                return GetQueryOverviewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetQueryOverviewViewModel GetQueryOverviewMSSQL(CommonEQQRequestModel model, string userId) {
            using (SQLServerEQQueryEntities ctx = _sQLServerEQQDbContext.Create())
            {
                // A user passes only if the Id matches and LockoutEnabled is false; otherwise a
                // plain Exception is thrown before anything is counted.
                var user = ctx.tQQAspNetUsers.Where(e => e.Id == userId && !e.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var result = new GetQueryOverviewViewModel();

                // The license is loaded up front; at the end its ProductFeatures supply the
                // active-query limit.
                var license = LicenseHelper.GetLicenseOfMachine();
                
                // Kept as IQueryable so the optional database filter below can be composed onto it
                // before any count runs.
                var query = ctx.tQQSQLExecs.AsQueryable();

                // This count runs before the DatabaseId filter is applied, so it always covers
                // every catalog except EQQDemo, whatever DatabaseId the request carries.
                result.TotalActiveQueriesWithoutEQQDemo = query.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();

                // DatabaseId 0 means no filter; any other value must match an existing
                // tQQDatabases row or an exception is thrown.
                if (model.DatabaseId != 0)
                {
                    var targetDatabase = ctx.tQQDatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault();
                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }
                    // Both catalog and schema must match. For example, a database row with
                    // Database "Sales" and Schema "dbo" keeps only rows whose SQLCatalog is
                    // "Sales" and whose SQLSchema is "dbo".
                    query = query.Where(q => q.SQLCatalog == targetDatabase.Database && q.SQLSchema == targetDatabase.Schema);
                }

                // The Where clauses are translated to SQL, but AsEnumerable makes Count enumerate
                // the returned rows in memory, and each of these lines sends its own database
                // request.
                result.TotalQueries = query.AsEnumerable().Count();
                // The six status counts add up to TotalQueries only if every row has one of these
                // six statuses.
                result.TotalInProcessQueries = query.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                result.TotalSavedQueries = query.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                result.TotalGeneratedQueries = query.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                result.TotalActiveQueries = query.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                result.TotalInactiveQueries = query.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                result.TotalVoidQueries = query.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();

                // Int32.Parse throws if the "eqq-active-query" feature value is missing or not an
                // integer, and the exception reaches the caller.
                result.ActiveQueryLimit = Int32.Parse(license.ProductFeatures.Get("eqq-active-query"));

                return result;
            }
        }

        /// <summary>
        /// Same steps as GetQueryOverviewMSSQL, applied to tQQSQLViews.
        /// </summary>
        private GetViewOverviewViewModel GetViewOverviewMSSQL(CommonEQQRequestModel model, string userId)
        {
            using (SQLServerEQQueryEntities ctx = _sQLServerEQQDbContext.Create())
            {
                var user = ctx.tQQAspNetUsers.Where(e => e.Id == userId && !e.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var result = new GetViewOverviewViewModel();

                var license = LicenseHelper.GetLicenseOfMachine();

                var query = ctx.tQQSQLViews.AsQueryable();

                // Runs before the DatabaseId filter, so it always counts active views across all
                // catalogs except EQQDemo.
                result.TotalActiveViewsWithoutEQQDemo = query.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();

                if (model.DatabaseId != 0)
                {
                    var targetDatabase = ctx.tQQDatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault();
                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }
                    // Views are filtered by the same catalog and schema rule as queries.
                    query = query.Where(v => v.SQLCatalog == targetDatabase.Database && v.SQLSchema == targetDatabase.Schema);
                }

                // As with queries, each count loads its matching rows and counts them in memory.
                result.TotalViews = query.AsEnumerable().Count();
                result.TotalInProcessViews = query.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                result.TotalSavedViews = query.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                result.TotalGeneratedViews = query.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                result.TotalActiveViews = query.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                result.TotalInactiveViews = query.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                result.TotalVoidViews = query.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // Parsed from the "eqq-active-view" feature; a missing or non-integer value
                // throws.
                result.ActiveViewLimit = Int32.Parse(license.ProductFeatures.Get("eqq-active-view"));

                return result;
            }
        }

        /// <summary>
        /// Combines the view and query overviews in one context, with a single user check, a single
        /// license read and a single database lookup shared by both filters.
        /// </summary>
        private GetSystemOverviewViewModel GetSystemOverviewMSSQL(CommonEQQRequestModel model, string userId)
        {
            using (SQLServerEQQueryEntities ctx = _sQLServerEQQDbContext.Create())
            {
                var user = ctx.tQQAspNetUsers.Where(e => e.Id == userId && !e.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var result = new GetSystemOverviewViewModel();

                var license = LicenseHelper.GetLicenseOfMachine();

                var viewQuery = ctx.tQQSQLViews.AsQueryable();
                var queryQuery = ctx.tQQSQLExecs.AsQueryable();

                // Both totals that exclude EQQDemo are taken before either query is narrowed, so
                // they ignore DatabaseId.
                result.TotalActiveViewsWithoutEQQDemo = viewQuery.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                result.TotalActiveQueriesWithoutEQQDemo = queryQuery.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                
                if (model.DatabaseId != 0)
                {
                    var targetDatabase = ctx.tQQDatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault();
                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }
                    // The same database record filters both sets, so the view and query counts
                    // describe the same catalog and schema.
                    viewQuery = viewQuery.Where(v => v.SQLCatalog == targetDatabase.Database && v.SQLSchema == targetDatabase.Schema);
                    queryQuery = queryQuery.Where(q => q.SQLCatalog == targetDatabase.Database && q.SQLSchema == targetDatabase.Schema);
                }

                result.TotalViews = viewQuery.AsEnumerable().Count();
                result.TotalInProcessViews = viewQuery.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                result.TotalSavedViews = viewQuery.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                result.TotalGeneratedViews = viewQuery.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                result.TotalActiveViews = viewQuery.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                result.TotalInactiveViews = viewQuery.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                result.TotalVoidViews = viewQuery.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // The view limit comes from "eqq-active-view"; a parse failure here means no
                // result is returned.
                result.ActiveViewLimit = Int32.Parse(license.ProductFeatures.Get("eqq-active-view"));

                // Query counts come from queryQuery, which shares the database filter set above.
                result.TotalQueries = queryQuery.AsEnumerable().Count();
                result.TotalInProcessQueries = queryQuery.Where(e => e.StatusId == (int)Constants.Status.InProcess).AsEnumerable().Count();
                result.TotalSavedQueries = queryQuery.Where(e => e.StatusId == (int)Constants.Status.AllSaved).AsEnumerable().Count();
                result.TotalGeneratedQueries = queryQuery.Where(e => e.StatusId == (int)Constants.Status.Generated).AsEnumerable().Count();
                result.TotalActiveQueries = queryQuery.Where(e => e.StatusId == (int)Constants.Status.Active).AsEnumerable().Count();
                result.TotalInactiveQueries = queryQuery.Where(e => e.StatusId == (int)Constants.Status.Inactive).AsEnumerable().Count();
                result.TotalVoidQueries = queryQuery.Where(e => e.StatusId == (int)Constants.Status.Void).AsEnumerable().Count();
                // The query limit comes from "eqq-active-query" and is parsed the same way as the
                // view limit.
                result.ActiveQueryLimit = Int32.Parse(license.ProductFeatures.Get("eqq-active-query"));

                return result;
            }
        }
    }
}
