/*
 * Helpers shared across the app, with all state kept in statics: a process-wide MemoryCache with a
 * five-minute absolute expiry, a log4net logger, and the global Dynamic LINQ parsing config set
 * once in the static constructor. Filter and order strings for System.Linq.Dynamic.Core are built
 * from reflected property types, with text escaped and operators and literals checked against
 * whitelists. Query strings are parsed into QueryModel, ParameterModel and CommonEQQRequestModel,
 * and settings are read from or written to settings.json at the site root. Key checks,
 * user-database checks, role checks and identifier quoting branch on ConnectionSQLModel.DBSystem
 * to one of three entity contexts. Phone formatting, random strings, exception logging and
 * connectivity probes make up the rest.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.Identity;
using System.Data.SqlClient;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Data.Odbc;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace WelveRio.Helpers
{
    public static class Utility
    {
        /// <summary>
        /// Runs once, before the first use of any member of Utility. It changes the shared
        /// ParsingConfig.Default, so the setting applies to all Dynamic LINQ parsing in the
        /// process, not only to this class.
        /// </summary>
        static Utility()
        {
            // the date filters below call ToString() on the date parts, which System.Linq.Dynamic.Core allows only when asked
            ParsingConfig.Default.AllowEqualsAndToStringMethodsOnObject = true;
        }

        #region caching, timeout
        /// <summary>
        /// Used by AddCache as an absolute expiry counted from the moment of adding. Reading an
        /// entry does not extend it.
        /// </summary>
        public const int CACHE_DURATION_MINUTES = 5;
        /// <summary>
        /// MemoryCache.Default is one instance for the whole process, so keys here share a space
        /// with any other code using Default.
        /// </summary>
        public static readonly MemoryCache _cache = MemoryCache.Default;
        #endregion
        /// <summary>
        /// The logger is named after Utility. It is written to by LogInformation and
        /// GetAllMessages.
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Utility));

        #region global
        public static void LogInformation(string message)
        {
            log.Info(message);
        }

        #endregion

        #region Caching
        public static void ClearCache(string key)
        {
            // Removing a key that is not present does nothing.
            _cache.Remove(key);
        }

        public static void AddCache(string key, object result)
        {
            // MemoryCache.Add does not overwrite: if the key already exists it returns false and
            // keeps the old value and expiry. To replace an entry, call ClearCache first.
            _cache.Add(key, result, DateTime.Now.AddMinutes(CACHE_DURATION_MINUTES));
        }

        public static object GetCache(string key)
        {
            // Returns null when the key was never added or has expired.
            return _cache.Get(key);
        }
        #endregion

        #region filter, order, split
        /// <summary>
        /// Builds one Dynamic LINQ predicate for the property named filterName, chosen by its
        /// underlying type (Nullable is unwrapped first). The name must match a public property
        /// exactly, including case; otherwise FirstOrDefault gives null and reading PropertyType
        /// throws a NullReferenceException. Example: string property Name with value ab gives
        /// Name.Contains("ab"), or Name = "ab" when the comparison is "=".
        /// </summary>
        public static string GetWhereConditionString(Type t, string filterName, string filterValue, string comparision = null)
        {
            var properties = t.GetProperties();
            var filterProperty = properties.Where(s => s.Name == filterName).FirstOrDefault();
            var propType = filterProperty.PropertyType;
            if (propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                propType = propType.GetGenericArguments()[0];
            }
            // Type.Name of System.String is "String", so the lowercase compare matches string
            // properties.
            if (propType.Name.ToLower() == "string")
            {
                if (string.IsNullOrEmpty(comparision))
                {
                    // With no comparison, strings match by substring rather than equality.
                    return string.Format("{0}.Contains(\"{1}\")", filterName, EscapeFilterText(filterValue));
                }
                else
                {
                    // The operator is checked against the whitelist but inserted as given, so
                    // surrounding spaces stay in the output.
                    return string.Format("{0} {2} \"{1}\"", filterName, EscapeFilterText(filterValue), CheckComparison(comparision));
                }
            }
            else if (propType.Name.ToLower() == "datetime")
            {
                DateTime temp;
                // TryParse uses the current culture. A parsed value becomes a whole-day range from
                // midnight to the next midnight. AddDays rolls over month and year, so a value on
                // a month's last day gets an upper bound on day 1 of the next month.
                if (DateTime.TryParse(filterValue, out temp))
                {
                    DateTime tomorrowDate = temp.AddDays(1);
                    return string.Format("{0} >= DateTime({1}, {2}, {3}) AND {0} < DateTime({4}, {5}, {6})", filterName, temp.Year, temp.Month, temp.Day, tomorrowDate.Year, tomorrowDate.Month, tomorrowDate.Day);
                }
                else
                {
                    // This tests the declared PropertyType because propType has already been
                    // unwrapped. The nullable form guards with HasValue before reading Value.
                    if (filterProperty.PropertyType.IsGenericType && filterProperty.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        // Text that is not a date is matched against the digits of the year, month
                        // and day. For example "3" matches month 3, days 3, 13, 23, 30 and 31, and
                        // any year containing a 3. These ToString calls are why the static
                        // constructor enables ToString.
                        return string.Format("{0}.HasValue AND ({0}.Value.Year.ToString().Contains(\"{1}\") OR {0}.Value.Month.ToString().Contains(\"{1}\") OR {0}.Value.Day.ToString().Contains(\"{1}\"))", filterName, EscapeFilterText(filterValue));
                    }
                    else
                    {
                        return string.Format("({0}.Year.ToString().Contains(\"{1}\") OR {0}.Month.ToString().Contains(\"{1}\") OR {0}.Day.ToString().Contains(\"{1}\"))", filterName, EscapeFilterText(filterValue));
                    }
                }
            }
            else
            {
                // Numbers, booleans, enums and other non-string types are inserted unquoted, so
                // the literal must pass CheckFilterLiteral.
                if (string.IsNullOrEmpty(comparision))
                {
                    // For example, property Age with value 42 gives "Age = 42".
                    return string.Format("{0} = {1}", filterName, CheckFilterLiteral(filterValue));
                }
                else
                {
                    return string.Format("{0} {2} {1}", filterName, CheckFilterLiteral(filterValue), CheckComparison(comparision));
                }
            }
        }

        /// <summary>
        /// Whitelist of the only operators CheckComparison accepts. Both C#-style and SQL-style
        /// inequality are listed.
        /// </summary>
        private static readonly string[] AllowedComparisons = { "=", "==", "!=", "<>", "<", "<=", ">", ">=" };

        private static string EscapeFilterText(string value)
        {
            // Backslashes are doubled before quotes are escaped. In the reverse order, the
            // backslash added in front of each quote would itself be doubled. A null value is
            // returned as null, which string.Format renders as empty.
            return value == null ? value : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private static string CheckComparison(string comparision)
        {
            // The check is made on the trimmed value, so " >= " passes. Callers only reach this
            // with a non-empty comparison.
            if (!AllowedComparisons.Contains(comparision.Trim()))
                throw new ArgumentException("Invalid comparison operator.");
            return comparision;
        }

        private static string CheckFilterLiteral(string value)
        {
            // Accepts only letters, digits, underscore, dot, plus and minus. Spaces, quotes and
            // parentheses throw, so "1 OR 1" is rejected. Because of *, an empty string matches
            // the pattern.
            if (value == null || !Regex.IsMatch(value, @"^[\w.+\-]*$"))
                throw new ArgumentException("Invalid filter value.");
            return value;
        }

        /// <summary>
        /// FieldName and Type are copied into the string without checks, in list order. For
        /// example, Name/asc then Id/desc gives "Name asc,Id desc". An empty list gives "", and a
        /// null list throws.
        /// </summary>
        public static string GetOrderString(List<OrderModel> orders)
        {
            List<string> orderItems = new List<string>();
            for (int i = 0; i < orders.Count; i++)
            {
                orderItems.Add(string.Format("{0} {1}", orders[i].FieldName, orders[i].Type));
            }
            return string.Join(",", orderItems);
        }

        /// <summary>
        /// Parse date value into string year
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string SplitYearFromDate(DateTime date)
        {
            return date.Year.ToString();
        }
        #endregion

        #region query
        /// <summary>
        /// Every key is optional. A missing or unparseable Page or Count leaves the QueryModel
        /// default. JSON in Order, MultipleOrders or Filters that fails to parse throws from
        /// JsonConvert.
        /// </summary>
        public static QueryModel GetQueryModel(HttpRequest httpRequest)
        {
            QueryModel queryModel = new QueryModel();
            if (httpRequest.QueryString["Page"] != null)
            {
                string pageString = httpRequest.QueryString["Page"];
                int pageNumber;
                if (int.TryParse(pageString, out pageNumber))
                {
                    queryModel.Page = pageNumber;
                }
            }

            if (httpRequest.QueryString["Count"] != null)
            {
                string countString = httpRequest.QueryString["Count"];
                int countNumber;
                if (int.TryParse(countString, out countNumber))
                {
                    queryModel.Count = countNumber;
                }
            }

            if (httpRequest.QueryString["Order"] != null)
            {
                string orderString = httpRequest.QueryString["Order"];
                // Order carries one JSON object with FieldName and Type. Its two fields are copied
                // into a fresh OrderModel.
                var tempOrder = JsonConvert.DeserializeObject<OrderModel>(orderString);
                queryModel.Order = new OrderModel
                {
                    FieldName = tempOrder.FieldName,
                    Type = tempOrder.Type
                };
            }

            if (httpRequest.QueryString["MultipleOrders"] != null)
            {
                string orderString = httpRequest.QueryString["MultipleOrders"];
                var tempOrder = JsonConvert.DeserializeObject<MultipleOrders>(orderString);
                // Only the Items list of the MultipleOrders object is kept.
                queryModel.MultipleOrders = tempOrder.Items;
            }

            if (httpRequest.QueryString["Filters"] != null)
            {
                string filtersString = httpRequest.QueryString["Filters"];
                // Filters arrive as comma-separated JSON objects without brackets. Wrapping them
                // makes a JSON array, so {"a":1},{"b":2} becomes [{"a":1},{"b":2}].
                filtersString = string.Format("[{0}]", filtersString);
                List<FilterModel> temp = JsonConvert.DeserializeObject<List<FilterModel>>(filtersString);
                queryModel.Filters = temp;
            }

            if (httpRequest.QueryString["GetAll"] != null)
            {
                string getAll = httpRequest.QueryString["GetAll"];
                bool getAllBool;
                // TryParse sets getAllBool to false on text it cannot read, so anything other than
                // true/True gives false.
                bool.TryParse(getAll, out getAllBool);
                queryModel.GetAll = getAllBool;
                if (queryModel.GetAll)
                {
                    // This runs after Page is read, so GetAll=true overrides any Page value sent.
                    queryModel.Page = 1;
                }
            }
            return queryModel;
        }
        #endregion

        #region Format string
        /// <summary>
        /// Removes spaces, then puts "(" before index 0, ") " before index 3 and "-" before index
        /// 6. So 0123456789 becomes "(012) 345-6789". Short input stops early: 12345 gives "(123)
        /// 45". Characters past the tenth are appended unchanged. Null input throws at Replace.
        /// </summary>
        public static string FormatPhoneNumber(string phone)
        {
            StringBuilder phoneFormated = new StringBuilder();
            phone = phone.Replace(" ", "").Trim();
            if (!string.IsNullOrEmpty(phone))
            {
                for (int i = 0; i < phone.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            phoneFormated.Append("(");
                            break;
                        case 3:
                            phoneFormated.Append(") ");
                            break;
                        case 6:
                            phoneFormated.Append("-");
                            break;
                        default:
                            break;
                    }
                    phoneFormated.Append(phone[i]);
                }
            }
            return phoneFormated.ToString();
        }
        #endregion

        #region Setting
        public static string GetSetting(string key)
        {
            // MapPath("~") gives the application root, so this works only during a request, when
            // HttpContext.Current is set.
            var path = Path.Combine(HttpContext.Current.Server.MapPath("~"), "settings.json");
            if (File.Exists(path))
            {
                // The file is read and parsed on every call, with nothing cached. It must be a
                // JSON array of Setting objects. Names are compared case-sensitively, and the
                // first match wins.
                var stringDataFromFile = File.ReadAllText(path);
                var listData = JsonConvert.DeserializeObject<List<Setting>>(stringDataFromFile);
                var setting = listData.Where(s => s.Name == key).FirstOrDefault();
                if (setting != null)
                {
                    return setting.Value;
                }
                else
                {
                    // A missing key and a missing file both throw plain Exception rather than
                    // returning null.
                    throw new Exception("Setting key does not exist.");
                }
            }
            else
            {
                throw new Exception("Setting file does not exist.");
            }
        }

        /// <summary>
        /// Unlike GetSetting, this does not check that the file exists, so File.ReadAllText throws
        /// when it is missing. The whole list is read, changed in memory and written back indented,
        /// replacing the file.
        /// </summary>
        public static void UpsertSetting(Setting setting)
        {
            var path = Path.Combine(HttpContext.Current.Server.MapPath("~"), "settings.json");
            var stringDataFromFile = File.ReadAllText(path);
            var listData = JsonConvert.DeserializeObject<List<Setting>>(stringDataFromFile);
            bool checkUpdate = false;
            // The loop does not stop at the first match, so every entry with the same Name gets
            // the new Value. The setting is appended only when none matched.
            for (int i = 0; i < listData.Count; i++)
            {
                if (listData[i].Name == setting.Name)
                {
                    listData[i].Value = setting.Value;
                    checkUpdate = true;
                }
            }
            if (!checkUpdate)
            {
                listData.Add(setting);
            }
            string json = JsonConvert.SerializeObject(listData, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(path, json);
        }
        #endregion

        #region Random string
        /// <summary>
        /// Picks uniformly from 36 uppercase letters and digits using System.Random. A length of 0
        /// gives "". A negative length makes Enumerable.Repeat throw ArgumentOutOfRangeException.
        /// </summary>
        public static string RandomString(int length)
        {
            Random random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }
        #endregion

        #region custom attribute

        /// <summary>
        /// Finds the enum member's field by its name and returns its Description attribute, or the
        /// name if there is none. For a value that is not a single defined member, GetField returns
        /// null and the next line throws.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
        #endregion
        #region Check foreign key constraint before update, delete, insert
        /// <summary>
        /// This method is used to verify the values for both primary key and foreign key which
        /// is will be added into table. If you want this method work properly, it should be tested
        /// and complement for all table names.
        /// </summary>
        /// <param name="listForeignKeys"></param>
        /// <returns></returns>
        public static List<string> VerifyForeignKeys(List<KeyWithTwoValuesPair> listForeignKeys)
        {
            // Each entry gives a table (Key), a column (Value1) and a value (Value2).
            // ValueQuoteWrap chooses string or int binding. The result lists Value1 for each entry
            // with no matching row, so an empty list means all keys were found, and an unknown
            // DBSystem also returns an empty list.
            try
            {
                List<string> listInvalidFieldName = new List<string>();
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
                    {
                        foreach (var temp in listForeignKeys)
                        {
                            // {{0}} escapes to a literal {0}, which EF's SqlQuery turns into a
                            // bound parameter. Table Orders and column CustomerId give "SELECT
                            // CustomerId FROM Orders WHERE CustomerId = {0}". Table and column
                            // names are inserted as given, without the quoting from
                            // GetObjectWrapperChar.
                            string format = "SELECT {0} FROM {1} WHERE {0} = {{0}}";
                            string query = string.Format(format, temp.Value1, temp.Key);
                            int result = 0;
                            if (temp.ValueQuoteWrap)
                            {
                                result = context.Database.SqlQuery<string>(query, Convert.ToString(temp.Value2)).Count();
                            }
                            else
                            {
                                // Convert.ToInt32 throws on a value that is not numeric, and that
                                // exception propagates. The selected column must also be readable
                                // as int, or string for the quoted branch.
                                result = context.Database.SqlQuery<int>(query, Convert.ToInt32(temp.Value2)).Count();
                            }
                            if (result == 0)
                            {
                                // A column is added once per failing entry, so the same name can
                                // appear more than once.
                                listInvalidFieldName.Add(temp.Value1);
                            }
                        }
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
                    {
                        foreach (var temp in listForeignKeys)
                        {
                            string format = "SELECT {0} FROM {1} WHERE {0} = {{0}}";
                            string query = string.Format(format, temp.Value1, temp.Key);
                            int result = 0;
                            if (temp.ValueQuoteWrap)
                            {
                                result = context.Database.SqlQuery<string>(query, Convert.ToString(temp.Value2)).Count();
                            }
                            else
                            {
                                result = context.Database.SqlQuery<int>(query, Convert.ToInt32(temp.Value2)).Count();
                            }
                            if (result == 0)
                            {
                                listInvalidFieldName.Add(temp.Value1);
                            }
                        }
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
                    {
                        foreach (var temp in listForeignKeys)
                        {
                            string format = "SELECT {0} FROM {1} WHERE {0} = {{0}}";
                            string query = string.Format(format, temp.Value1, temp.Key);
                            int result = 0;
                            if (temp.ValueQuoteWrap)
                            {
                                result = context.Database.SqlQuery<string>(query, Convert.ToString(temp.Value2)).Count();
                            }
                            else
                            {
                                result = context.Database.SqlQuery<int>(query, Convert.ToInt32(temp.Value2)).Count();
                            }
                            if (result == 0)
                            {
                                listInvalidFieldName.Add(temp.Value1);
                            }
                        }
                    }
                }
                else
                {
                }
                   
                return listInvalidFieldName;
            }
            catch (Exception)
            {
                // Rethrowing with throw keeps the original stack trace. The try/catch does not
                // change behaviour.
                throw;
            }
        }
        #endregion
        #region find parameter query when requesting download excel file
        /// <summary>
        /// Returns true only when a user-database link row exists for this user and database and
        /// the linked database is active. Include fetches that database in the same query. An
        /// unknown DBSystem returns false.
        /// </summary>
        public static bool VerifyUserDatabase(int databaseId, string userId)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
                    {
                        var userDatabase = context.tQQUserDatabases.Include("tQQDatabase").Where(s => s.UserId == userId && s.DatabaseId == databaseId).FirstOrDefault();
                        return userDatabase != null && userDatabase.tQQDatabase.IsActive;
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
                    {
                        var userDatabase = context.tqquserdatabases.Include("tQQDatabase").Where(s => s.UserId == userId && s.DatabaseId == databaseId).FirstOrDefault();
                        return userDatabase != null && userDatabase.tqqdatabase.IsActive;
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
                    {
                        var userDatabase = context.tQQUserDatabases.Include("tQQDatabase").Where(s => s.UserId == userId && s.DatabaseId == databaseId).FirstOrDefault();
                        return userDatabase != null && userDatabase.tQQDatabase.IsActive;
                    }
                }
                else
                {
                    return false;
                }
                   
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fills ParameterModel from the query string in the same way as GetQueryModel: missing or
        /// unparseable keys leave the defaults. An empty CommandName is ignored.
        /// </summary>
        public static WelveRio.Models.DataControllerModels.ParameterModel GetParameterModel(HttpRequest httpRequest)
        {
            WelveRio.Models.DataControllerModels.ParameterModel parameterModel = new WelveRio.Models.DataControllerModels.ParameterModel();
            if (httpRequest.QueryString["CommandName"] != null)
            {
                string command = httpRequest.QueryString["CommandName"];
                if (!string.IsNullOrEmpty(command))
                {
                    parameterModel.CommandName = command;
                }
            }

            if (httpRequest.QueryString["DatabaseId"] != null)
            {
                string database = httpRequest.QueryString["DatabaseId"];
                int databaseId;
                if (int.TryParse(database, out databaseId))
                {
                    parameterModel.DatabaseId = databaseId;
                }
            }

            if (httpRequest.QueryString["Id"] != null)
            {
                string id = httpRequest.QueryString["Id"];
                int idFound;
                if (int.TryParse(id, out idFound))
                {
                    parameterModel.Id = idFound;
                }
            }

            if (httpRequest.QueryString["Parameters"] != null)
            {
                string parameters = httpRequest.QueryString["Parameters"];
                // Parameters arrive as comma-separated JSON objects and are wrapped in brackets to
                // form an array, as Filters are.
                parameters = string.Format("[{0}]", parameters);
                List<EQQParameter> listParameters = JsonConvert.DeserializeObject<List<EQQParameter>>(parameters);
                parameterModel.Parameters = listParameters;
            }
            return parameterModel;
        }
        #endregion

        #region verify user, role
        /// <summary>
        /// First requires a user row with this Id and LockoutEnabled false; otherwise it throws
        /// instead of returning false. Then it checks that any user-role row for the user has the
        /// column named after the role at or above the level's number.
        /// </summary>
        public static bool VerifyUserRole(string userId, Constants.EQQRole role, Constants.EQQPermissionLevel level)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
                    {
                        var userAccount = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                        if (userAccount == null)
                        {
                            string message = "User Id is not found or inactive.";
                            throw new Exception(message);
                        }

                        // The role enum's name becomes a column name and the level's integer value
                        // a literal. userId is bound as @0. A role named X with a level of value 2
                        // gives "UserId = @0 AND X >= 2", so each role member must name a numeric
                        // column on the user-role entity.
                        string cond = "UserId = @0 AND " + role.ToString() + " >= " + ((int)level).ToString();
                        var listRoleUsers = context.tQQAspNetUserRoles.Where(cond, userId).ToList();
                        return listRoleUsers.Count > 0 ? true : false;
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
                    {
                        var userAccount = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                        if (userAccount == null)
                        {
                            string message = "User Id is not found or inactive.";
                            throw new Exception(message);
                        }

                        string cond = "UserId = @0 AND " + role.ToString() + " >= " + ((int)level).ToString();
                        List<tqqaspnetuserrole> listRoleUsers = context.tqqaspnetuserroles.Where(cond, userId).ToList();
                        return listRoleUsers.Count > 0 ? true : false;
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
                    {
                        var userAccount = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                        if (userAccount == null)
                        {
                            string message = "User Id is not found or inactive.";
                            throw new Exception(message);
                        }

                        string cond = "UserId = @0 AND " + role.ToString() + " >= " + ((int)level).ToString();
                        var listRoleUsers = context.tQQAspNetUserRoles.Where(cond, userId).ToList();
                        return listRoleUsers.Count > 0 ? true : false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region find common eqq
        /// <summary>
        /// Reads only DatabaseId. A missing or unparseable value leaves the model default.
        /// </summary>
        public static CommonEQQRequestModel GetCommonEQQModel(HttpRequest httpRequest)
        {
            CommonEQQRequestModel commonEQQRequestModel = new CommonEQQRequestModel();
            if (httpRequest.QueryString["DatabaseId"] != null)
            {
                string database = httpRequest.QueryString["DatabaseId"];
                int databaseId;
                if (int.TryParse(database, out databaseId))
                {
                    commonEQQRequestModel.DatabaseId = databaseId;
                }
            }
            return commonEQQRequestModel;
        }
        #endregion

        #region Create random string
        /// <summary>
        /// Random bytes come from the cryptographic provider. GetNonZeroBytes keeps each byte in
        /// 1..255, and each is mapped to a character by modulo 36. Byte 37 gives 37 % 36 = 1, which
        /// is '1'; byte 36 gives '0'. The alphabet puts digits first, unlike RandomString. Length 0
        /// returns just the prefix.
        /// </summary>
        public static string CreateRandomString(int length, string prefix)
        {
            using (var provider = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[length];
                provider.GetNonZeroBytes(bytes);
                var builder = new char[length];
                var digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
                var digitsLength = digits.Length;
                for (int i = 0; i < length; i++)
                {
                    builder[i] = digits[bytes[i] % digitsLength];
                }
                return prefix + new string(builder);
            }
        }
        #endregion
        /// <summary>
        /// The bytes are decoded as text by StreamReader, which defaults to UTF-8 and switches
        /// encoding if a byte-order mark is present. No base64 decoding happens here. A null array
        /// throws from the MemoryStream constructor.
        /// </summary>
        public static string ReadTextFromBinary(byte[] base64Data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(base64Data))
                {
                    using (StreamReader reader = new StreamReader(ms))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Extension method that needs a current HTTP request with an OWIN context and an
        /// authenticated user. Each recursion level logs one error entry holding the URL, user id,
        /// request body and that level's exception. The result chains messages outermost first: two
        /// levels give "A \r\nInnerException: B", with spaces around the separator.
        /// </summary>
        public static string GetAllMessages(this Exception ex, string separator = "\r\nInnerException:")
        {
            var request = HttpContext.Current.Request;
            dynamic LogObject = new ExpandoObject();
            LogObject.Url = request.Url;
            LogObject.UserId = request.GetOwinContext().Authentication.User.Identity.GetUserId();
            // The StreamReader is not disposed, so the request input stream is left open. It reads
            // from the stream's current position.
            StreamReader requestReader = new StreamReader(request.InputStream);
            string requestBody = requestReader.ReadToEnd();
            LogObject.RequestFromPost = requestBody;
            LogObject.Exception = ex;

            log.Error(LogObject);
            if (ex.InnerException == null)
                return ex.Message;
            return $"{ex.Message} {separator} {ex.InnerException.GetAllMessages(separator)}";
        }

        #region extSqlEmptySpace



        #region Create wrapper string for MS SQL Server
        /// <summary>
        /// Returns the characters used to quote identifiers for the active database: brackets for
        /// SQL Server, backticks for MySQL and double quotes for PostgreSQL. An unknown DBSystem
        /// returns null, which callers must handle.
        /// </summary>
        public static WelveRio.Models.DataControllerModels.GetObjectWrapperCharacter GetObjectWrapperChar()
        {
            if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
            {
                return new WelveRio.Models.DataControllerModels.GetObjectWrapperCharacter("[", "]", Constants.DBSystemName.MSSQL);
            }
            else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
            {
                return new WelveRio.Models.DataControllerModels.GetObjectWrapperCharacter("`", "`", Constants.DBSystemName.MySQL);
            }
            else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
            {
                return new WelveRio.Models.DataControllerModels.GetObjectWrapperCharacter("\"", "\"", Constants.DBSystemName.PostgreSQL);
            }
            else
            {
                return null;
            }
        }
        #endregion
        #endregion

        #region Detect internet connection

        /// <summary>
        /// Any HTTP response counts as valid, including 404 or 500, because the status code is
        /// never read. An exception (a malformed URL, DNS failure, refused connection or timeout)
        /// returns false. HttpClient's default timeout applies.
        /// </summary>
        public static async Task<bool> CheckValidUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            var handler = new HttpClientHandler();
            var client = new HttpClient(handler);

            try
            {
                using (var msg = new HttpRequestMessage(HttpMethod.Get, url))
                using (var response = await client.SendAsync(msg))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsValidURL(string URL)
        {
            if(string.IsNullOrEmpty(URL))
                return false;

            string Pattern = @"(http|https|ftp|)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&%\$#_]*)?([a-zA-Z0-9\-\?\,\'\/\+&%\$#_]+)";
            // A new compiled Regex is built on every call.
            Regex Rgx = new Regex(Pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            return Rgx.IsMatch(URL);
        }

        /// <summary>
        /// Sends one ICMP echo with a 3000 ms timeout. Any status other than Success, such as
        /// TimedOut, returns false, and so does any exception thrown by Ping.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                using (Ping myPing = new Ping())
                {
                    String host = "8.8.8.8"; // IP Google free Public DNS
                    int timeout = 3000;
                    PingReply reply = myPing.Send(host, timeout);
                    return reply != null && reply.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }

}
