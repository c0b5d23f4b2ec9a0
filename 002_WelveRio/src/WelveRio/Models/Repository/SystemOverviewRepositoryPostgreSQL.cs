/*
 * Counts saved SQL queries and views by status for an overview, optionally narrowed to one
 * database's catalog and schema, and returns the counts with active-item limits read from the
 * machine's license. Each public method forwards to a private PostgreSQL method. That method opens
 * a new context, rejects unknown or lockout-enabled users, and counts active items outside the
 * "EQQDemo" catalog before any filter is applied. It then narrows the source by database and
 * issues one count per status. The system overview runs both the query and view logic in a single
 * context.
 */
using WelveRio.Models.IRepository;
using System.Data.SqlClient;
using System.Transactions;
using WelveRio.Models.DataControllerModels;
using System;
using System.Dynamic;
using System.Linq;
using log4net;
using System.Data;
using WelveRio.Models.ModelContexts;
using System.Data.Entity;
using Portable.Licensing;
using WelveRio.Helpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Implements ISystemOverviewRepository against PostgreSQL; the only state it holds is the
    /// injected context provider.
    /// </summary>
    public class SystemOverviewRepositoryPostgreSQL : ISystemOverviewRepository
    {

        /// <summary>
        /// Source of database contexts; each private method calls Create once and disposes the
        /// result through its using block, so no context outlives a call.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;

        public SystemOverviewRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext)
        {
  
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
        }
        /// <summary>
        /// The catch only rethrows with a bare throw, so the caller sees the original exception and
        /// stack trace unchanged.
        /// </summary>
        public GetQueryOverviewViewModel GetQueryOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                return GetQueryOverviewPostgreSQL(model, userId);
            }
            catch(Exception ex)
            {
                throw;
            }
           
        }

        public GetSystemOverviewViewModel GetSystemOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                return GetSystemOverviewPostgreSQL(model, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public GetViewOverviewViewModel GetViewOverview(CommonEQQRequestModel model, string userId)
        {
            try
            {
                return GetViewOverviewPostgreSQL(model, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the query overview: user check, license read, the unfiltered demo-excluded count,
        /// an optional database filter, then one count per status.
        /// </summary>
        private GetQueryOverviewViewModel GetQueryOverviewPostgreSQL(CommonEQQRequestModel model, string userId)
        {

            using (PostgreSQLEQQueryEntities eqQPostgreSQLEntities = _postgreSQLEQQDbContext.Create())
            {

                // A user counts as valid only if the Id matches and LockoutEnabled is false; a
                // missing or lockout-enabled user fails the call before anything is counted.
                var currentUser = eqQPostgreSQLEntities.tQQAspNetUsers.FirstOrDefault(e => e.Id == userId && e.LockoutEnabled == false);

                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                const string productFeature_ActiveQuery = "eqq-active-query";

                var response = new GetQueryOverviewViewModel();

                // read the license key
                var license = LicenseHelper.GetLicenseOfMachine();

                // AsQueryable gives an IQueryable variable, so the optional Where below can
                // replace it and the later filters still build one combined database query.
                var allQueries = eqQPostgreSQLEntities.tQQSQLExecs.AsQueryable();

                // This runs before the database filter, so it always spans every database; for
                // example, 5 active queries with 2 in the EQQDemo catalog gives 3.
                response.TotalActiveQueriesWithoutEQQDemo = allQueries.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();

                // A DatabaseId of 0 means no filtering, and the counts cover every catalog and
                // schema.
                if (model.DatabaseId != 0)
                {
                    var targetDatabase = eqQPostgreSQLEntities.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                    if (targetDatabase == null)
                    {
                        // An unknown nonzero DatabaseId stops the call with an exception instead
                        // of returning zero counts.
                        throw new Exception("Database Id is not found or inactive.");
                    }
                    // A query belongs to the chosen database only when both its catalog and its
                    // schema match the database's Database and Schema values.
                    allQueries = allQueries.Where(q => q.SQLCatalog == targetDatabase.Database && q.SQLSchema == targetDatabase.Schema);
                }
                
                // AsEnumerable moves Count into memory, so each of these lines runs its own query
                // and loads the matching rows before counting them.
                response.TotalQueries = allQueries.AsEnumerable().Count();
                // The status counts each cover one status; rows with a status outside these six
                // add to TotalQueries only, so the six can sum to less than the total.
                response.TotalInProcessQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Void).AsEnumerable().Count();
                // The limit comes from the license feature string, not the database; a value that
                // int.Parse cannot read throws here, after every count has already run.
                response.ActiveQueryLimit = int.Parse(license.ProductFeatures.Get(productFeature_ActiveQuery));

                return response;
            }

        }

        /// <summary>
        /// Mirrors the query overview but reads the view table and the view limit feature.
        /// </summary>
        private GetViewOverviewViewModel GetViewOverviewPostgreSQL(CommonEQQRequestModel model, string userId)
        {

            using (PostgreSQLEQQueryEntities eqQPostgreSQLEntities = _postgreSQLEQQDbContext.Create())
            {

                var currentUser = eqQPostgreSQLEntities.tQQAspNetUsers.FirstOrDefault(e => e.Id == userId && e.LockoutEnabled == false);

                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                const string productFeature_ActiveView = "eqq-active-view";

                var response = new GetViewOverviewViewModel();

                // read the license key
                var license = LicenseHelper.GetLicenseOfMachine();

                var allViews = eqQPostgreSQLEntities.tQQSQLViews.AsQueryable();
                
                // Taken before the database filter, so a selected database never changes this
                // demo-excluded active view count.
                response.TotalActiveViewsWithoutEQQDemo = allViews.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();

                // Zero leaves allViews unfiltered; any other value must match a row in the
                // databases table or the call fails.
                if (model.DatabaseId != 0)
                {
                    var targetDatabase = eqQPostgreSQLEntities.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }
                    // Catalog and schema must both match, so views with the same catalog in
                    // another schema are left out.
                    allViews = allViews.Where(v => v.SQLCatalog == targetDatabase.Database && v.SQLSchema == targetDatabase.Schema);
                }
                
                // Every count below runs its own query over the filtered set and counts the loaded
                // rows in memory.
                response.TotalViews = allViews.AsEnumerable().Count();
                response.TotalInProcessViews = allViews.Where(e => e.StatusId == (short)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedViews = allViews.Where(e => e.StatusId == (short)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Void).AsEnumerable().Count();
                // The view limit uses a separate license feature key from the query limit, so the
                // two limits are parsed independently.
                response.ActiveViewLimit = int.Parse(license.ProductFeatures.Get(productFeature_ActiveView));

                return response;
            }

        }

        /// <summary>
        /// Combines the view and query overviews with one context, one user check and one license
        /// read, and returns both sets of counts in a single model.
        /// </summary>
        private GetSystemOverviewViewModel GetSystemOverviewPostgreSQL(CommonEQQRequestModel model, string userId)
        {

            using (PostgreSQLEQQueryEntities eqQPostgreSQLEntities = _postgreSQLEQQDbContext.Create())
            {

                var currentUser = eqQPostgreSQLEntities.tQQAspNetUsers.FirstOrDefault(e => e.Id == userId && e.LockoutEnabled == false);

                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                const string productFeature_ActiveView = "eqq-active-view";
                const string productFeature_ActiveQuery = "eqq-active-query";

                var response = new GetSystemOverviewViewModel();

                // read the license key
                var license = LicenseHelper.GetLicenseOfMachine();

                var allViews = eqQPostgreSQLEntities.tQQSQLViews.AsQueryable();
                  

                var allQueries = eqQPostgreSQLEntities.tQQSQLExecs.AsQueryable();

                // Both demo-excluded active counts are computed before the database filter, so
                // they stay global while the other counts can be narrowed.
                response.TotalActiveViewsWithoutEQQDemo = allViews.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();
                response.TotalActiveQueriesWithoutEQQDemo = allQueries.Where(e => e.SQLCatalog != "EQQDemo" && e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();

                if (model.DatabaseId != 0)
                {
                    // A single database lookup supplies the catalog and schema filter for both
                    // views and queries.
                    var targetDatabase = eqQPostgreSQLEntities.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                    if (targetDatabase == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }
                    // Reassigning both sources here makes every count below apply to the selected
                    // database.
                    allViews = allViews.Where(v => v.SQLCatalog == targetDatabase.Database && v.SQLSchema == targetDatabase.Schema);
                    allQueries = allQueries.Where(q => q.SQLCatalog == targetDatabase.Database && q.SQLSchema == targetDatabase.Schema);
                }


                // View counts follow the same per-status scheme as GetViewOverviewPostgreSQL, one
                // query per status.
                response.TotalViews = allViews.AsEnumerable().Count();
                response.TotalInProcessViews = allViews.Where(e => e.StatusId == (short)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedViews = allViews.Where(e => e.StatusId == (short)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidViews = allViews.Where(e => e.StatusId == (short)Constants.Status.Void).AsEnumerable().Count();
                // Parsed between the two count groups, so an unreadable view limit throws before
                // any query counts run.
                response.ActiveViewLimit = int.Parse(license.ProductFeatures.Get(productFeature_ActiveView));
             
                // Query counts mirror GetQueryOverviewPostgreSQL over the same filtered database.
                response.TotalQueries = allQueries.AsEnumerable().Count();
                response.TotalInProcessQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.InProcess).AsEnumerable().Count();
                response.TotalSavedQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.AllSaved).AsEnumerable().Count();
                response.TotalGeneratedQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Generated).AsEnumerable().Count();
                response.TotalActiveQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Active).AsEnumerable().Count();
                response.TotalInactiveQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Inactive).AsEnumerable().Count();
                response.TotalVoidQueries = allQueries.Where(e => e.StatusId == (short)Constants.Status.Void).AsEnumerable().Count();
                // The query limit is parsed last; the response is returned only after both limits
                // parse.
                response.ActiveQueryLimit = int.Parse(license.ProductFeatures.Get(productFeature_ActiveQuery));

                return response;
            }

        }
    }
}
