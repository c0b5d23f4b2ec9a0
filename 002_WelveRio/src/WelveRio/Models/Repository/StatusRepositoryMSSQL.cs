/*
 * Lists every status row from the SQL Server context as view models sorted by StatusId, in one
 * page. GetStatuses forwards to GetStatusesMSSQL, which opens a context for each call and fetches
 * and maps all rows before disposing it.
 */
#region

using System;
using System.Linq;
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;

#endregion

namespace WelveRio.Models.Repository
{
    public class StatusRepositoryMSSQL : StatusRepositoryBase
    {
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;

        public StatusRepositoryMSSQL(ISQLServerEQQDbContext sQLServerEQQDbContext)
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
        }

        public override GetStatusViewsModel GetStatuses()
        {
            try
            {
                return GetStatusesMSSQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetStatusViewsModel GetStatusesMSSQL()
        {
            using (var _context = _sQLServerEQQDbContext.Create())
            {
                // The whole table is loaded and mapped in memory, then sorted by StatusId after
                // mapping.
                var statuses = _context.tQQStatus.AsEnumerable().Select(f => Mapper.Map<GetStatusViewModel>(f)).ToList();
                statuses = statuses.OrderBy(s => s.StatusId).ToList();

                // Every status goes into a single page: ItemPerPage and TotalItems both equal the
                // row count, which is 0 for an empty table, and CurrentPage is 1.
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
