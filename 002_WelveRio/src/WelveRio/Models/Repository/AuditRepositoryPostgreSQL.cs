/*
 * Reads audit log records from a PostgreSQL-backed context in two ways: as a filtered, paged
 * listing, and as a summary of one user's activity grouped by action. Each method opens its own
 * context through Create on the injected object, builds a LINQ query from the optional filters,
 * runs it asynchronously, and disposes the context when the using block ends. Any failure is
 * rethrown as a plain Exception whose message is built by Utility.GetAllMessages. The only thing
 * the methods share is the injected context source.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public class AuditRepositoryPostgreSQL : AuditRepositoryBase
    {
        /// <summary>
        /// Source of contexts rather than a live context; each method calls Create and disposes
        /// what it gets, so nothing held here is disposed by this class.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _context;

        public AuditRepositoryPostgreSQL(IPostgreSQLEQQDbContext context)
        {
            _context = context;
        }

        public override async Task<GetAuditLogsViewModel> GetAuditLogs(
            DateTime? fromDate = null, DateTime? toDate = null, string userId = null,
            string action = null, int page = 1, int pageSize = 100)
        {
            try
            {
                // A fresh context per call means no tracked entities or open state carry over
                // between calls.
                using (var context = _context.Create())
                {
                    // Filters are stacked onto this queryable, and nothing reaches the database
                    // until CountAsync and ToListAsync run.
                    var query = context.tQQAuditLogs.AsQueryable();

                    // Apply filters
                    if (fromDate.HasValue)
                        query = query.Where(a => a.Timestamp >= fromDate.Value);

                    // Both date bounds are inclusive, so a toDate at midnight leaves out records
                    // stamped later that same day.
                    if (toDate.HasValue)
                        query = query.Where(a => a.Timestamp <= toDate.Value);

                    // A null or empty userId (and likewise action) means no filter at all, not a
                    // match on an empty value.
                    if (!string.IsNullOrEmpty(userId))
                        query = query.Where(a => a.UserId == userId);

                    if (!string.IsNullOrEmpty(action))
                        query = query.Where(a => a.Action == action);

                    // Get total count
                    var totalCount = await query.CountAsync();

                    // Get page results
                    var auditLogs = await query
                        .OrderByDescending(a => a.Timestamp)
                        .Skip((page - 1) * pageSize)
                        .Take(pageSize)
                        .Select(a => new GetAuditLogViewModel
                        {
                            AuditId = a.AuditId,
                            UserId = a.UserId,
                            Action = a.Action,
                            EntityType = a.EntityType,
                            EntityId = a.EntityId,
                            Details = a.Details,
                            IPAddress = a.IPAddress,
                            UserAgent = a.UserAgent,
                            DatabaseId = a.DatabaseId,
                            Timestamp = a.Timestamp,
                            SessionId = a.SessionId
                        })
                        .ToListAsync();

                    // TotalItems is counted before Skip/Take, so callers can work out the page
                    // count. For example, page 3 with pageSize 100 skips 200 rows and returns at
                    // most 100 of them.
                    return new GetAuditLogsViewModel
                    {
                        TotalItems = totalCount,
                        CurrentPage = page,
                        ItemPerPage = pageSize,
                        Data = auditLogs
                    };
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only this combined message text, with no inner
                // exception attached.
                var message = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new Exception(message);
            }
        }

        /// <summary>
        /// The newest 1000 matching records are taken before grouping, so Count and LastActivity
        /// describe only that window. For example, with 1500 records the per-action counts add up
        /// to at most 1000.
        /// </summary>
        public override async Task<List<GetUserActivityViewModel>> GetUserActivity(string userId, DateTime? fromDate = null, DateTime? toDate = null)
        {
            try
            {
                using (var context = _context.Create())
                {
                    // Unlike GetAuditLogs, the user filter is always applied here.
                    var query = context.tQQAuditLogs
                        .Where(a => a.UserId == userId);

                    // Apply date filters
                    if (fromDate.HasValue)
                        query = query.Where(a => a.Timestamp >= fromDate.Value);

                    if (toDate.HasValue)
                        query = query.Where(a => a.Timestamp <= toDate.Value);

                    // Get activity summary
                    var activities = await query.OrderByDescending(a => a.Timestamp)
                        .Take(1000) // Safety limit
                        .GroupBy(a => a.Action)
                        .Select(g => new GetUserActivityViewModel
                        {
                            Action = g.Key,
                            Count = g.Count(),
                            LastActivity = g.Max(a => a.Timestamp),
                            UserId = userId,
                            RecentActivities = g.OrderByDescending(a => a.Timestamp)
                                              .Take(10)
                                              .Select(a => new GetRecentActivitiesViewModel
                                              {
                                                  EntityId = a.EntityId,
                                                  EntityType = a.EntityType,
                                                  Details = a.Details,
                                                  Timestamp = a.Timestamp,
                                                  IPAddress = a.IPAddress
                                              })
                                              .ToList()
                        })
                        .ToListAsync();

                    // Each element covers one action and holds up to 10 of its most recent entries
                    // from within the window.
                    return activities;
                }
            }
            catch (Exception ex)
            {
                // Wrapped the same way as in GetAuditLogs.
                var message = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new Exception(message);
            }
        }
    }
}
