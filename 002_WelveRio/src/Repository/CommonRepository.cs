/*
 * Clones stored SQL views and then stored queries from one MySQL database to another, and turns
 * the outcome into a per-item report. The view clone runs first and the query clone second, and
 * both write into one log builder passed by ref. Each clone call returns a map from a source id to
 * a nullable target id. The method then opens a context, turns both ids into names and marks each
 * item with Status 1 or 0.
 */
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ServiceModels;
using WelveRio.CoreServices;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Text;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.RptControllerModels;
using static WelveRio.CoreServices.ConstantHelper;
using MySql.Data.MySqlClient;
using static WelveRio.Models.SecurityHelper.SecurityModelManager;
using WelveRio.Models.RptQueryModels;
using WelveRio.Models.Repository;
using static WelveRio.Models.MySQLHelper.MySQLModelHelper;
using static WelveRio.CoreServices.ConvertHelperUtility;
using static WelveRio.CoreServices.DateTimeHelperUtility;
using static WelveRio.Models.DBViewQueryLoop;
using AutoMapper;
using System.Linq.Dynamic;
using Block = Microsoft.SqlServer.TransactSql.ScriptDom.Block;
using If = Microsoft.SqlServer.TransactSql.ScriptDom.If;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : ICommonRepository
    {
        #region PRIVATE METHODS FOR CLONING
        private CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDBMySQL(CloneDataFromDBToDBBindingModel model, string userId)
        {
            // One builder is passed by ref through both clone calls, so their messages end up in a
            // single Log string, view entries before query entries.
            StringBuilder log = new StringBuilder();
            var cloneViewResult = CloneViewsFromDBToDBMySQL(model, userId, ref log);
            var cloneQryResult = CloneQueriesFromDBToDBMySQL(model, userId, ref log);
            
            CloneDataFromRDBMSToRDBMSViewMode result = new CloneDataFromRDBMSToRDBMSViewMode();

            // This is set before any item is checked. Per-item outcome is carried only by Status,
            // so the result reports success even when some items have Status 0.
            result.IsSucess = true;

            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                result.Views = new List<CloneResultItem>();
                result.Queries = new List<CloneResultItem>();
                foreach (var sourceId in cloneViewResult.Keys)
                {
                    var cri = new CloneResultItem();
                    // FirstOrDefault yields null when no view row has this id, so Source can be
                    // null.
                    string sourceName = context.tqqsqlviews.Where(s => s.SQLViewId == sourceId).Select(s => s.SQLName).FirstOrDefault();
                    cri.Source = sourceName;
                    // A null target id means the item was not cloned, so Target stays null and
                    // Status is 0. For example, key 7 mapped to 12 gives Status 1 and the SQLName
                    // of row 12.
                    if (cloneViewResult[sourceId].HasValue)
                    {
                        var targetId = cloneViewResult[sourceId].Value;
                        string targetName = context.tqqsqlviews.Where(s => s.SQLViewId == targetId).Select(s => s.SQLName).FirstOrDefault();
                        cri.Target = targetName;
                        cri.Status = 1;
                    }
                    else
                    {
                        cri.Target = null;
                        cri.Status = 0;
                    }
                    result.Views.Add(cri);
                }
                foreach (var sourceId in cloneQryResult.Keys)
                {
                    var cri = new CloneResultItem();
                    // Queries are named by ProcName from tqqsqlexecs, while views use SQLName from
                    // tqqsqlviews. Source is null when no row matches.
                    string sourceName = context.tqqsqlexecs.Where(s => s.SQLExecId == sourceId).Select(s => s.ProcName).FirstOrDefault();
                    cri.Source = sourceName;
                    if (cloneQryResult[sourceId].HasValue)
                    {
                        var targetId = cloneQryResult[sourceId].Value;
                        string targetName = context.tqqsqlexecs.Where(s => s.SQLExecId == targetId).Select(s => s.ProcName).FirstOrDefault();
                        cri.Target = targetName;
                        cri.Status = 1;
                    }
                    else
                    {
                        cri.Target = null;
                        cri.Status = 0;
                    }
                    result.Queries.Add(cri);
                }                
            }
            // This is read only after both clone calls have returned, so it holds the entries from
            // both.
            result.Log = log.ToString();
            return result;
        }
        #endregion
    }
}
