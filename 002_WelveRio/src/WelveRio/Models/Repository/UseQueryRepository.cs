using AutoMapper;
using AutoMapper.QueryableExtensions;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Providers;
using log4net;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Class UseQueryRepositoryBase.
    /// Implements the <see cref="WelveRio.Models.IRepository.IUseQueryRepository" />
    /// </summary>
    /// <seealso cref="WelveRio.Models.IRepository.IUseQueryRepository" />
    public abstract class UseQueryRepositoryBase : IUseQueryRepository
    {
        /// <summary>
        /// Gets the queries.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="userId">The application user identifier.</param>
        /// <returns>GetUseQueriesViewModel.</returns>
        public abstract GetUseQueriesViewModel GetQueries(QueryModel model, string userId);

        /// <summary>
        /// Derived repositories supply the query execution. The cancellation token lets a caller
        /// abandon a running query for the given user.
        /// </summary>
        public abstract Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the same binding model as ExportQueryResult. Like the other asynchronous members,
        /// it accepts a cancellation token so long-running work can be stopped.
        /// </summary>
        public abstract Task<ExecuteQueryAndExportViewModel> ExecuteQueryAndExport(ExportQueryResultBindingModel model, string userId, CancellationToken cancellation);

        public abstract Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken);


        /// <summary>
        /// Gets the query detail asynchronous.
        /// </summary>
        /// <param name="key">The query key.</param>
        /// <param name="userId">The application user identifier.</param>
        /// <returns>GetUseQueryDetailViewModel.</returns>
        public abstract GetUseQueryDetailViewModel GetQueryDetailAsync(int key, string userId);

        /// <summary>
        /// Gets the query parameters.
        /// </summary>
        /// <param name="queryName">Name of the query.</param>
        /// <param name="userId">The application user identifier.</param>
        /// <returns>List&lt;GetQueryParameterViewModel&gt;.</returns>
        public abstract List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId);
    }
}
