/*
 * Returns every status row from SQL Server or MySQL, depending on the global database setting, as
 * a single unpaged page. Rows are mapped to view models in memory and then sorted by StatusId.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.IRepository;
using System;
using System.Linq;
using System.Linq.Dynamic;
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    public class StatusRepository : IStatusRepository
    {
        public GetStatusViewsModel GetStatuses()
        {
            try
            {
                // An unrecognized database system yields null instead of a result.
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return GetStatusesMSSQL();
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GetStatusesMySQL();
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetStatusViewsModel GetStatusesMSSQL()
        {
            using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
            {
                // The whole table is loaded and mapped before sorting, so the ordering happens in
                // memory on the mapped StatusId.
                var status = context.tQQStatus.AsEnumerable().Select(f => Mapper.Map<GetStatusViewModel>(f)).ToList();
                status = status.OrderBy(s=>s.StatusId).ToList();
                // Everything fits on one page, so ItemPerPage and TotalItems are both the row
                // count and CurrentPage is 1; an empty table gives zeros with page 1.
                GetStatusViewsModel result = new GetStatusViewsModel
                {
                    Data = status,
                    ItemPerPage = status.Count,
                    TotalItems = status.Count,
                    CurrentPage = 1
                };

                return result;
            }
        }

        private GetStatusViewsModel GetStatusesMySQL()
        {
            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                // Mirrors the SQL Server path over the MySQL status set.
                var status = context.tqqstatus.AsEnumerable().Select(f => Mapper.Map<GetStatusViewModel>(f)).ToList();
                status = status.OrderBy(s => s.StatusId).ToList();

                GetStatusViewsModel result = new GetStatusViewsModel
                {
                    Data = status,
                    ItemPerPage = status.Count,
                    TotalItems = status.Count,
                    CurrentPage = 1
                };

                return result;
            }
        }
    }

}
