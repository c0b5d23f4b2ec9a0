/*
 * Reads join type rows from a PostgreSQL context, then sorts, filters and pages them as the
 * QueryModel asks. It maps each row to a view model and flags it as default when its description
 * is in a constant list. The result also carries the total number of matches and the paging
 * values.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using System.Linq.Dynamic.Core;

namespace WelveRio.Models.Repository
{
    public class JoinTypeRepositoryPostgreSQL : JoinTypeRepositoryBase
    {
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        public JoinTypeRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
        }

        /// <summary>
        /// Get join types
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override GetJoinTypesViewModel GetJoinTypes(QueryModel model)
        {
            try
            {
                return GetJoinTypesPostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get JoinTypes PostgreSQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private GetJoinTypesViewModel GetJoinTypesPostgreSQL(QueryModel model)
        {
            // A new context is created for each call and disposed when the call returns, so
            // nothing is shared between requests.
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var rs = context.tQQJoinTypes.AsQueryable();
                if (model.Order != null)
                {
                    // System.Linq.Dynamic.Core parses the ordering text, so FieldName must be a
                    // property of tQQJoinType and Type a direction keyword. For example
                    // "JoinTypeId" and "desc" give "JoinTypeId desc".
                    rs = rs.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    // Without an explicit order the rows are sorted by id, which gives Skip/Take
                    // below a fixed sequence to page over.
                    rs = rs.OrderBy(s => s.JoinTypeId);
                }
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var lstConditons = new List<string>();
                    foreach (var filterEl in model.Filters)
                    {
                        // Filters with a null or empty value are skipped, so a filter list made
                        // only of blanks leaves the query unfiltered.
                        if (!string.IsNullOrEmpty(filterEl.FilterValue))
                        {
                            // Utility builds a dynamic-LINQ predicate string for the named
                            // tQQJoinType field and the given value.
                            var condition = Utility.GetWhereConditionString(typeof(tQQJoinType), filterEl.FieldName, filterEl.FilterValue, null);
                            lstConditons.Add(condition);
                        }
                    }

                    if (lstConditons.Count > 0)
                    {
                        if (lstConditons.Count > 1)
                        {
                            // Two or more conditions are combined so a row must match all of them,
                            // e.g. "A" and "B" become "A AND B".
                            var conditon = string.Join(" AND ", lstConditons);
                            rs = rs.Where(conditon);
                        }
                        else
                        {
                            rs = rs.Where(lstConditons[0]);
                        }
                    }
                }

                // The count is taken after filtering but before paging, so TotalItems is every
                // match and not just this page.
                var recordsCount = rs.Count();
                if (model.GetAll)
                {
                    // With GetAll nothing is skipped, and the response reports page 1.
                    model.Page = 1;
                    // Do not need paging
                }
                else
                {
                    // Page is 1-based. With Page 3 and Count 20, rows 41–60 are returned; a Page
                    // of 0 would give a negative Skip.
                    rs = rs.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                // AsEnumerable ends the database query here, so AutoMapper runs in memory on the
                // rows already fetched.
                var data = rs.AsEnumerable().Select(f => Mapper.Map<GetJoinTypeViewModel>(f)).ToList();
                foreach (var item in data)
                {
                    // IsDefault is worked out after mapping and is not read from the database.
                    item.IsDefault = Constants.DefaultJoinType.Contains(item.JoinTypeDescription);
                }
                var rsModel = new GetJoinTypesViewModel
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = recordsCount,
                    CurrentPage = model.Page
                };
                return rsModel;
            }
        }
    }
}
