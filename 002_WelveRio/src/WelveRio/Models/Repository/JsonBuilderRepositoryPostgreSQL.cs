/*
 * Serves one page of a catalogued stored query from a PostgreSQL-backed store as a JSON response.
 * Row index and row size come in as text. They are normalised, then forced into the request's
 * @RowIndex and @RowSize parameters, and the query is executed through the use-query repository
 * resolved at construction. A first page with unreturned rows gets a fresh random code under which
 * its total is stored; follow-up pages present that code to recover the total. The result reports
 * the rows, the total where known, the page size used, and where the next page starts.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelveRio.Models.Repository
{
    public class JsonBuilderRepositoryPostgreSQL : JsonBuilderRepositoryBase
    {
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        /// <summary>
        /// Resolved from the factory when the repository is built, and used both to run queries and
        /// to list their parameters.
        /// </summary>
        private IUseQueryRepository _useQueryRepository;
        public JsonBuilderRepositoryPostgreSQL(IRepositoryResolveFactory useQueryRepository, IPostgreSQLEQQDbContext postgreSQLEQQDbContext)
        {
            _useQueryRepository = useQueryRepository.ResolveUseQueryRepository();
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
        }
        public override async Task<JSONReponseViewModel> ExecuteQuery(GraphBuilderRequestModel model, string userId, string rowSizeStr, string queryLogCode, string rowIndexStr, CancellationToken cancellation)
        {
            return await ExecuteQueryPostgreSQL(model, userId, rowSizeStr, queryLogCode, rowIndexStr, cancellation);
        }

        public override List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId)
        {
            return _useQueryRepository.GetQueryParameters(queryName, userId);
        }

        public async Task<JSONReponseViewModel> ExecuteQueryPostgreSQL(GraphBuilderRequestModel model, string userId, string rowSizeStr, string queryLogCode, string rowIndexStr, CancellationToken cancellation)
        {
            var maxBatchSize = Settings.Default.QueryJSONMaxBatchSize;
            var rowSize = maxBatchSize;
            int rowIndex = 0;
            // Parsing is tolerant: "abc", "0" and "1" all end as 0, the first-page marker, while
            // "300" is kept as 300.
            if (!string.IsNullOrEmpty(rowIndexStr))
            {
                var parseRs = Int32.TryParse(rowIndexStr, out rowIndex);
                if (!parseRs || rowIndex <= 1)
                {
                    rowIndex = 0;
                }
            }
            // A size that is missing, unparsable or above the configured maximum becomes that
            // maximum; with a maximum of 100, "20" stays 20 and "250" becomes 100.
            if (!string.IsNullOrEmpty(rowSizeStr))
            {
                var parseRs = Int32.TryParse(rowSizeStr, out rowSize);
                if (!parseRs || rowSize > maxBatchSize)
                {
                    rowSize = maxBatchSize;
                }
            }

            var paramsModel = new ExportQueryResultBindingModel();
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                var tQQSQLExecs = (from s in context.tQQSQLExecs
                                   where s.ProcName == model.QueryName
                                   select s).FirstOrDefault();
                // The query must exist in the catalogue table; otherwise the call throws, naming
                // the query as the exception's parameter name.
                if (tQQSQLExecs == null)
                {
                    throw new ArgumentNullException(model.QueryName);
                }
                paramsModel.CommandName = model.QueryName;
                paramsModel.EQQParameters = model.Parameters;
                // The first-page marker 0 is passed to the query as "-1". A caller-supplied
                // @RowIndex is overwritten in place, in every entry with that name, so no
                // duplicate is added.
                if (!paramsModel.EQQParameters.Exists(s => s.ParameterName == "@RowIndex"))
                {
                    paramsModel.EQQParameters.Add(new EQQParameter()
                    {
                        ParameterName = "@RowIndex",
                        Value = (rowIndex == 0) ? "-1" : rowIndex.ToString(),
                    });
                }
                else
                {
                    foreach (var rowParamEl in paramsModel.EQQParameters.Where(s => s.ParameterName == "@RowIndex"))
                    {
                        rowParamEl.Value = (rowIndex == 0) ? "-1" : rowIndex.ToString();
                    }
                }

                // @RowSize follows the same add-or-overwrite rule, always carrying the clamped
                // size.
                if (!paramsModel.EQQParameters.Exists(s => s.ParameterName == "@RowSize"))
                {
                    paramsModel.EQQParameters.Add(new EQQParameter()
                    {
                        ParameterName = "@RowSize",
                        Value = rowSize.ToString(),
                    });
                }
                else
                {
                    foreach (var rowSizeEl in paramsModel.EQQParameters.Where(s => s.ParameterName == "@RowSize"))
                    {
                        rowSizeEl.Value = rowSize.ToString();
                    }
                }
                // The context is disposed after this point, so only the catalogue's SQLExecId
                // travels on to the execution call.
                paramsModel.Id = tQQSQLExecs.SQLExecId;
            }
            ExecuteQueryAndExportViewModel rs = await _useQueryRepository.ExecuteQueryAndExport(paramsModel, userId, cancellation);
            var data = new JSONReponseViewModel();
            // The total is taken from the query result only on the first page; a code is generated
            // and stored only if that total exceeds the rows returned here.
            if (rowIndex == 0)
            {
                data.TotalItems = rs.TotalItems;
                if (rs.TotalItems > rs.Data.Count)
                {
                    // generate JSON query code 
                    var newQueryLogCode = Helpers.Utility.RandomString(10);
                    StoreQueryResultTotalItems(paramsModel, rs.TotalItems, newQueryLogCode);
                    data.QueryMoreCode = newQueryLogCode;
                }
            }
            else
            {
                // Without a code, a later page reports no total; with one, the stored total is
                // looked up, and the code is returned again only when a total was found.
                if (!string.IsNullOrEmpty(queryLogCode))
                {
                    // return data total items in the query log 
                    data.TotalItems = GetLastQueryResultLog(paramsModel, queryLogCode);
                    data.QueryMoreCode = data.TotalItems != null ? queryLogCode : null;
                }
            }
            // When the total is zero and a single row came back, an empty list is returned in
            // place of that row.
            data.Items = rs.TotalItems == 0 && rs.Data.Count == 1 ? new List<Dictionary<string, object>>() : rs.Data;
            // With a known total, paging stops once this page reaches it: rowIndex 100, 100 items,
            // total 180 gives 200 ≥ 180, so NextRowIndex is null; with total 500 it is 200.
            if (data.TotalItems != null)
            {
                var ct = data.Items.Count + rowIndex;
                if (data.TotalItems > ct)
                {
                    data.NextRowIndex = data.Items.Count + rowIndex;
                }
                else
                {
                    data.NextRowIndex = null;
                }
            }
            else
            {
                // With no total to compare against, the next index is simply rowIndex plus the
                // item count.
                data.NextRowIndex = data.Items.Count + rowIndex;
            }
            data.RowSize = rowSize;
            data.CurrentRowIndex = rowIndex;

            return data;
        }
    }
}
