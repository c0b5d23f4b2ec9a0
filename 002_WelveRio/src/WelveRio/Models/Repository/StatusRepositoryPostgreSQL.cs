/*
 * Fetches every status row from the PostgreSQL context, maps each to a view model and sorts them
 * by StatusId, reporting them as one page. GetStatuses forwards to GetStatusesPostgreSQL, which
 * uses a new context for each call and disposes it once the list is built.
 */
#region

using System;
using System.Linq;
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;

#endregion

namespace WelveRio.Models.Repository
{
    public class StatusRepositoryPostgreSQL : StatusRepositoryBase
    {
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;

        public StatusRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
        }

        public override GetStatusViewsModel GetStatuses()
        {
            try
            {
                return GetStatusesPostgreSQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetStatusViewsModel GetStatusesPostgreSQL()
        {
            using (var _context = _postgreSQLEQQDbContext.Create())
            {
                // All rows are read and mapped in memory before the sort, so the ordering uses the
                // view model's StatusId.
                var statuses = _context.tQQStatuses.AsEnumerable().Select(f => Mapper.Map<GetStatusViewModel>(f)).ToList();
                statuses = statuses.OrderBy(s => s.StatusId).ToList();

                // The result is always a single page: ItemPerPage equals TotalItems equals the row
                // count, including 0 when there are no rows, and CurrentPage is 1.
                var entryDatasView = new GetStatusViewsModel
                {
                    Data = statuses,
                    ItemPerPage = statuses.Count,
                    TotalItems = statuses.Count,
                    CurrentPage = 1,
                };

                return entryDatasView;

            }
        }

    }
}
