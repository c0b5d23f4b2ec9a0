/*
 * Updates a saved query's header row and replaces its set of static where conditions in a SQL
 * Server database through Entity Framework. It then reads the query back and returns its ordered
 * conditions and status. The user, the target database and, when the query reads from a known
 * view, that view's status are checked first. Any failed check throws before anything is written.
 * The query row and the condition rows are changed in the context and committed together by one
 * SaveChanges call, and the response is built from a fresh load of the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        private UpdateQueryConditionsListViewModel UpdateConditionListMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
            {
                // Only users with lockout disabled may change a query, and the row found here
                // supplies the user name stamped into ChangedBy.
                var userExists = db.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userExists == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // The database the query targets must exist and be flagged active.
                var databaseExists = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (databaseExists == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // The mapped entity is attached and marked Modified further down, so every mapped
                // column of the query row is written back, not only the changed ones.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);
                var execToUpdate = db.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (execToUpdate == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // The view check applies only when FromObjectName matches a view's SQLName, and it
                // is skipped if no status row carries the Active description.
                var view = db.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (view != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = db.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (sttActive != null && view.StatusId != sttActive.StatusId)
                    {
                        throw new Exception("View To Use is not active.");
                    }
                }

                // A query with selected columns is marked AllSaved, otherwise InProcess; if that
                // status row is not found, StatusId keeps the value mapped from the model.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }

                updatedObj.ChangedBy = userExists.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                db.tQQSQLExecs.Attach(updatedObj);
                db.Entry(updatedObj).State = EntityState.Modified;

                List<int> listUpdatedIDs = new List<int>();
                var userChanging = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                // Conditions with a nonzero SQLExecId already exist, and their CreatorSeq values
                // mark the stored rows to keep.
                for (int i = 0; i < model.QueryConditionsList.Count; i++)
                {
                    if (model.QueryConditionsList[i].SQLExecId != 0)
                    {
                        listUpdatedIDs.Add(model.QueryConditionsList[i].CreatorSeq);
                    }
                }

                //* Delete Static Where List not used
                var toDeleteCreatorList = db.tQQSQLCreatorStaticWheres.Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.CreatorSeq)).ToList();
                // Every stored condition of this query whose CreatorSeq is not kept is removed.
                // For example, kept sequences 2 and 5 against stored 2, 3 and 5 remove only 3. If
                // no incoming condition carries an SQLExecId, all of the query's conditions are
                // deleted.
                db.tQQSQLCreatorStaticWheres.RemoveRange(toDeleteCreatorList);

                // Conditions for which ValidateConditionList returns false are neither added nor
                // updated, though a stored row with that CreatorSeq was still spared by the delete
                // step.
                foreach (QueryConditionListBindingModel newListModel in model.QueryConditionsList)
                {
                    //* Validate Validations Static Where
                    if (ValidateConditionList(newListModel))
                    {
                        tQQSQLCreatorStaticWhere updatedStaticObj = Mapper.Map<tQQSQLCreatorStaticWhere>(newListModel);
                        // A zero SQLExecId marks a new condition, so it is linked to this query
                        // and gets both creation and change stamps.
                        if (updatedStaticObj.SQLExecId == 0)
                        {
                            updatedStaticObj.SQLExecId = model.SQLExecId;
                            updatedStaticObj.DateLastChanged = DateTime.Now;
                            updatedStaticObj.DateCreated = DateTime.Now;
                            updatedStaticObj.CreatedBy = userChanging.UserName;
                            updatedStaticObj.ChangedBy = userChanging.UserName;
                            db.tQQSQLCreatorStaticWheres.Add(updatedStaticObj);
                        }
                        else
                        {
                            // Existing conditions keep the creation fields from the mapping and
                            // only get new change stamps before being attached as Modified.
                            updatedStaticObj.DateLastChanged = DateTime.Now;
                            updatedStaticObj.ChangedBy = userChanging.UserName;
                            db.tQQSQLCreatorStaticWheres.Attach(updatedStaticObj);
                            db.Entry(updatedStaticObj).State = EntityState.Modified;
                        }
                    }
                }

                // The query update, the deletions and the inserts are all sent in this single
                // call, which Entity Framework runs in one transaction.
                db.SaveChanges();

                //@@ Response
                var qExec = db.tQQSQLExecs.Include("tQQSQLCreatorColumns")
                   .Include("tQQSQLCreatorParams")
                   .Include("tQQSQLCreatorSortBies")
                   .Include("tQQSQLCreatorStaticWheres")
                   .Include("tQQSQLExecParams")
                   .Where(s => s.SQLExecId == model.SQLExecId)
                   .FirstOrDefault();

                if (qExec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                // The response is built from the reloaded row with its Include-loaded collections,
                // so it reflects what was stored rather than the incoming model.
                GetCreatedQueryDetailViewModel success = Mapper.Map<GetCreatedQueryDetailViewModel>(qExec);
                // Conditions are sorted by CreatorSeq and renumbered from 1, so sequences 3, 7 and
                // 9 get OrderIndex 1, 2 and 3.
                success.QueryConditionsList = success.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();
                for (int i = 0; i < success.QueryConditionsList.Count; i++)
                {
                    success.QueryConditionsList[i].OrderIndex = i + 1;
                    string conTypeStr = success.QueryConditionsList[i].ConditionType;
                    // Each label is looked up by matching ConditionType to ConditionTypeDesc, with
                    // one query per condition; an unmatched type leaves ConditionTypeLabel unset.
                    var conType = db.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(conTypeStr)).FirstOrDefault();
                    if (conType != null)
                    {
                        success.QueryConditionsList[i].ConditionTypeLabel = conType.Label;
                    }
                }

                // Only the ordered conditions and the query's status description are returned.
                return new UpdateQueryConditionsListViewModel()
                {
                    QueryConditionsList = success.QueryConditionsList,
                    QueryStatus = qExec.tQQStatu.StatusDescription
                };
            }
        }
    }
}
