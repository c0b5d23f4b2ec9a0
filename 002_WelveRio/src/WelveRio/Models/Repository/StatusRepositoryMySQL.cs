/*
 * Returns all status rows from the MySQL context, mapped to view models and sorted by StatusId, as
 * one page. GetStatuses calls GetStatusesMySQL, which creates a context for each call and finishes
 * reading before disposing it.
 */
#region

using System;
using System.Linq;
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;

#endregion

namespace WelveRio.Models.Repository
{
    public class StatusRepositoryMySQL : StatusRepositoryBase
    {
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;

        public StatusRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
        }

        public override GetStatusViewsModel GetStatuses()
        {
            try
            {
                return GetStatusesMySQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetStatusViewsModel GetStatusesMySQL()
        {
            using (var _context = _mySQLEQQDbContext.Create())
            {
                // Reads the full table and maps it in memory; the sort by StatusId is then applied
                // to the mapped list.
                var statuses = _context.tqqstatus.AsEnumerable().Select(f => Mapper.Map<GetStatusViewModel>(f)).ToList();
                statuses = statuses.OrderBy(s => s.StatusId).ToList();

                // No paging is done: ItemPerPage and TotalItems are both the list size, for
                // example 5 and 5 for five rows, and CurrentPage is 1.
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
