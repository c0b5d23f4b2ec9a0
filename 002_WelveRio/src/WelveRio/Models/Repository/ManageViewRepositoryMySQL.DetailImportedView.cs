/*
 * Builds the detail model for one imported SQL view after checking that the user's LockoutEnabled
 * flag is false and that the requested database is active. The view row is mapped with AutoMapper
 * and given its status text, then every exec record whose FromObjectName equals the view's SQLName
 * is mapped and given its status text too.
 */
using AutoMapper;
using System;
using System.Linq;
using System.Web;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        private GetImportedViewDetailViewModel GetDetailImportedViewMySQL(
            int id, CommonEQQRequestModel model, string userId)
        {
            // All queries must run inside this block; the ToList below materializes the exec list
            // before the context is disposed.
            using (var eqqDataBaseContext = _mySQLEQQDbContext.Create())
            {

                var user = eqqDataBaseContext.tqqaspnetusers
                        .Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();

                if (user == null)
                {
                    throw (new Exception("User Id is not found or inactive."));
                }

                var database = eqqDataBaseContext.tqqdatabases
                   .Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (database == null)
                {
                    throw (new Exception("Database Id is not found or inactive."));
                }

                // The validated database is not used to filter this lookup; id alone selects the
                // view.
                var viewDetail = eqqDataBaseContext.tqqsqlviews
                  .Where(s => s.SQLViewId == id).FirstOrDefault();

                if (viewDetail == null)
                {
                    throw (new Exception(String.Format("{0} is not found.", "View")));
                }

                var result = Mapper.Map<GetImportedViewDetailViewModel>(viewDetail);

                // This runs after mapping because StatusId comes from the mapped row; an unknown
                // StatusId leaves Status null.
                result.Status = eqqDataBaseContext.tqqstatus
                                        .Where(a => a.StatusId == result.StatusId)
                                        .Select(a => a.StatusDescription)
                                        .FirstOrDefault();

                // AsEnumerable makes the following Mapper.Map run in memory rather than inside the
                // query.
                var queryUsingViewDetailList = eqqDataBaseContext.tqqsqlexecs
                                    .Where(a => a.FromObjectName.Equals(result.SQLName))
                                        .AsEnumerable();

                result.QueryUsingViewList = queryUsingViewDetailList
                                            .Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                // Each item costs one status query, so a view used by N execs issues N extra
                // queries.
                foreach (var item in result.QueryUsingViewList)
                {
                    item.Status = eqqDataBaseContext.tqqstatus
                                   .Where(a => a.StatusId == item.StatusId)
                                   .Select(a => a.StatusDescription)
                                   .FirstOrDefault();
                }
                return result;
            }

        }
    }
}
