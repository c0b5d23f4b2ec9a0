/*
 * Runs a stored query against SQL Server in row batches and shapes the rows into a JSON response.
 * ExecuteQuery hands off to ExecuteQueryMSSQL. That method normalizes the row index and batch
 * size, then finds the procedure's tQQSQLExecs record and puts @RowIndex and @RowSize into the
 * parameter list. The query runs through the resolved use-query repository. On the first batch,
 * when more rows exist than were returned, the total is saved under a new random code using the
 * base class helper. Later batches pass that code to read the total back and work out the next row
 * index.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Properties;
using Newtonsoft.Json;

namespace WelveRio.Models.Repository
{
    public class JsonBuilderRepositoryMSSQL : JsonBuilderRepositoryBase
    {
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;

        private IUseQueryRepository _useQueryRepository;
        
        public JsonBuilderRepositoryMSSQL(
            IRepositoryResolveFactory useQueryRepository,
            ISQLServerEQQDbContext sQLServerEQQDbContext)
        {
            // The use-query repository is resolved once, here, and reused by both query execution
            // and parameter lookup.
            _useQueryRepository = useQueryRepository.ResolveUseQueryRepository();
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
        }

        /// <summary>
        /// Execute query
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <param name="cancellation"></param>
        /// <param name="queryLogCode"></param>
        /// <returns></returns>
        public override async Task<JSONReponseViewModel> ExecuteQuery(GraphBuilderRequestModel model, string userId, string rowSizeStr, string queryLogCode, string rowIndexStr, CancellationToken cancellation)
        {
            var rs = await ExecuteQueryMSSQL(model, userId, rowSizeStr, queryLogCode, rowIndexStr, cancellation);
            return rs;
        }


        /// <summary>
        /// Get Query Parameters
        /// </summary>
        /// <param name="queryName"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId)
        {
            var rs = _useQueryRepository.GetQueryParameters(queryName, userId);
            return rs;
        }


        /// <summary>
        /// ExecuteQuery MSSQL
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <param name="cancellation"></param>
        /// <param name="queryLogCode"></param>
        /// <returns></returns>
        public async Task<JSONReponseViewModel> ExecuteQueryMSSQL(GraphBuilderRequestModel model, string userId, string rowSizeStr, string queryLogCode, string rowIndexStr, CancellationToken cancellation)
        {
            // The configured maximum batch size is the default row size and also its upper limit.
            var maxBatchSize = Properties.Settings.Default.QueryJSONMaxBatchSize;
            int rowSize = maxBatchSize;
            int rowIndex = 0;
            if (!string.IsNullOrEmpty(rowIndexStr))
            {
                var parseRs = Int32.TryParse(rowIndexStr, out rowIndex);
                // Only parsed values above 1 are kept. "2" gives 2, while "1", "0", "-5" or "abc"
                // all become 0, which is treated as the first batch.
                if (!(parseRs && rowIndex > 1))
                    rowIndex = 0;
            }
            if (!string.IsNullOrEmpty(rowSizeStr))
            {
                var parseRs = Int32.TryParse(rowSizeStr, out rowSize);
                // Unparsable sizes and sizes above the maximum are replaced by the maximum; with a
                // maximum of 1000, "5000" gives 1000.
                if (!parseRs || rowSize > maxBatchSize)
                    rowSize = maxBatchSize;
            }

            ExportQueryResultBindingModel paramsModel = new ExportQueryResultBindingModel();
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var sqlExces = context.tQQSQLExecs.FirstOrDefault(s => s.ProcName == model.QueryName);
                if (sqlExces == null)
                {
                    // A query name with no matching ProcName stops the call before anything is
                    // executed.
                    throw new ArgumentNullException(model.QueryName);
                }
                paramsModel.CommandName = model.QueryName;
                // The request's own parameter list is reused, not copied, so the @RowIndex and
                // @RowSize entries added or changed below also appear in model.Parameters.
                paramsModel.EQQParameters = model.Parameters;

                // The first batch is sent to the procedure as "-1", not "0"; any other index is
                // sent as its number.
                if (!paramsModel.EQQParameters.Exists(s => s.ParameterName == "@RowIndex"))
                {
                    // If not exits rowIndex parameter
                    // create new parameter
                    paramsModel.EQQParameters.Add(new EQQParameter
                    {
                        ParameterName = "@RowIndex",
                        Value = rowIndex == 0 ? "-1" : rowIndex.ToString()
                    });
                }
                else
                {
                    // If exists, update value
                    foreach (var rowParamEl in paramsModel.EQQParameters.Where(s => s.ParameterName == "@RowIndex"))
                    {
                        // Every parameter named @RowIndex is overwritten, so a value the client
                        // supplied is replaced by the normalized one.
                        rowParamEl.Value = rowIndex == 0 ? "-1" : rowIndex.ToString();
                    }
                }

                // @RowSize is handled the same way, so the procedure always receives the clamped
                // batch size.
                if (!paramsModel.EQQParameters.Exists(s => s.ParameterName == "@RowSize"))
                {
                    // If not exits rowSize parameter
                    // create new parameter
                    paramsModel.EQQParameters.Add(new EQQParameter
                    {
                        ParameterName = "@RowSize",
                        Value = rowSize.ToString()
                    });
                }
                else
                {
                    // If exists, update value
                    foreach (var rowSizeEl in paramsModel.EQQParameters.Where(s => s.ParameterName == "@RowSize"))
                    {
                        rowSizeEl.Value = rowSize.ToString();
                    }
                }
                // Id links the export model to the procedure record found above; it is set while
                // the context is still open.
                paramsModel.Id = sqlExces.SQLExecId;
            }
            // The query runs after the context is disposed, using only the model built above.
            var rs = await _useQueryRepository.ExecuteQueryAndExport(paramsModel, userId, cancellation);
            var data = new JSONReponseViewModel();
            // The first batch takes the total from the query result. Later batches can only learn
            // it from the stored log file.
            if (rowIndex == 0)
            {
                data.TotalItems = rs.TotalItems;
                // A total larger than the returned rows means more batches exist. A new
                // 10-character code is made and the total is saved under it.
                if (rs.TotalItems > rs.Data.Count)
                {
                    // If TotalItem > batchsize
                    // Generate queryCode
                    string newQueryLogCode = Utility.RandomString(10);
                    // Store total items in log file
                    // with name = QueryName_QueryCode.json
                    StoreQueryResultTotalItems(paramsModel, rs.TotalItems, newQueryLogCode);
                    // The client sends this code back with later requests so the stored total can
                    // be found.
                    data.QueryMoreCode = newQueryLogCode;
                }

            }
            else
            {
                // A later batch without a code leaves TotalItems and QueryMoreCode null.
                if (!string.IsNullOrEmpty(queryLogCode))
                {
                    data.TotalItems = GetLastQueryResultLog(paramsModel, queryLogCode);
                    // The code is echoed back only while its log file still exists and can be
                    // read.
                    data.QueryMoreCode = data.TotalItems != null ? queryLogCode : null;
                }
            }
            // A result with zero total items and exactly one row is returned as an empty item
            // list.
            data.Items = rs.TotalItems == 0 && rs.Data.Count == 1 ? new List<Dictionary<string, object>>() : rs.Data;
            if (data.TotalItems != null)
            {
                // Example: total 250 and rowIndex 100 with 100 items gives next index 200. At
                // rowIndex 200 with 50 items, 250 is not greater than 250, so the next index is
                // null.
                if (data.TotalItems > data.Items.Count + rowIndex)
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
                // With no known total, the next index is always the current index plus the rows
                // returned, even when no rows came back.
                data.NextRowIndex = data.Items.Count + rowIndex;
            }
            // The response echoes the normalized size and index, not the raw request strings.
            data.RowSize = rowSize;
            data.CurrentRowIndex = rowIndex;
            return data;
        }
    }
}
