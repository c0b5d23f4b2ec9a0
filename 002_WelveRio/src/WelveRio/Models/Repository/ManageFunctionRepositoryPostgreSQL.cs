/*
 * Keeps the catalog of PostgreSQL functions that users may call. It lists entries and categories
 * with sorting, filtering and paging, turns uploaded CREATE FUNCTION scripts into catalog rows and
 * live database functions, updates or deletes them, and scans the public schema for bulk import.
 * Each operation opens and disposes its own context, while DDL and raw catalog queries go through
 * the query executor. Uploaded text passes through CleanScriptForStorage,
 * RemoveDropFunctionStatements and FormatSqlScript before PostgreSQLFunctionParser reads its name,
 * signature and arguments. A function referenced in tQQSQLFunctionRelations counts as in use,
 * which blocks script, scope and status changes and deletion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Text.RegularExpressions;
using AutoMapper;
using WelveRio.Controllers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Most public overrides forward to a private method with the same name plus PostgreSQL. The
    /// upload preview, create, detail and update entry points first require the ManageFunction role
    /// at Use level. Usage lookup, deletion, scanning and bulk import do their work inline in the
    /// public method.
    /// </summary>
    public class ManageFunctionRepositoryPostgreSQL: ManageFunctionRepositoryBase
    {
        /// <summary>
        /// Factory for the catalog context. Every method calls Create() inside a using block, so no
        /// context outlives a single call.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        /// <summary>
        /// Runs raw SQL against the PostgreSQL database outside the context: the DROP and CREATE
        /// FUNCTION statements and the pg_proc return-type lookup.
        /// </summary>
        private readonly IQueryExecutor _executor;
        /// <summary>
        /// Used only for the role check that guards the upload preview, create, detail and update.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;

        /// <summary>
        /// Stores the three dependencies as given; none of them is checked for null here.
        /// </summary>
        public ManageFunctionRepositoryPostgreSQL(
            IPostgreSQLEQQDbContext postgreSQLEQQDbContext,
            IQueryExecutor executor,
            IUtilityWrapper utilityWrapper)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _executor = executor;
            _utilityWrapper = utilityWrapper;
        }

        public override GetFunctionsModel GetBuiltInFunctions(QueryModel model)
        {
            try
            {
                return GetBuiltInFunctionsPostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetFunctionCategoriesModel GetFunctionCategories(QueryModel model)
        {
            try
            {
                return GetFunctionCategoriesPostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override ImportedFunctionInfoModel GetImportFunctionInfoFromUploadFile(ImportFunctionBindingModel model, string userId)
        {
            try
            {
                var roleEnum = Constants.EQQRole.ManageFunction;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                // VerifyUserRole decides whether the user holds ManageFunction at Use level. On
                // false, the call ends with a plain Exception before any database or file work
                // starts; its message joins the role's enum description and the level name.
                var userHasRole = _utilityWrapper.VerifyUserRole(userId, roleEnum, permissionLevel);
                if (!userHasRole)
                {
                    var errorMsg = $"Requires role level '{Utility.GetEnumDescription(roleEnum)} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(errorMsg);
                }
                
                // Only reached when the role check passed. The upload is read, parsed and
                // validated, but nothing is written.
                return GetImportFunctionInfoFromUploadFilePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override CreateImportedFunctionModel CreateImportedFunction(ImportFunctionBindingModel model, string userId, bool executeScript = true)
        {
            try
            {
                var roleEnum = Constants.EQQRole.ManageFunction;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                // Same ManageFunction / Use gate as the upload preview.
                // BulkImportExistingFunctions also comes through here, so the gate runs once for
                // each imported item.
                var userHasRole = _utilityWrapper.VerifyUserRole(userId, roleEnum, permissionLevel);
                if (!userHasRole)
                {
                    var errorMsg = $"Requires role level '{Utility.GetEnumDescription(roleEnum)} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(errorMsg);
                }
                
                // executeScript is passed through. When it is false, a global function is only
                // recorded, while a database-specific one is still created in the database under
                // its suffixed name.
                return CreateImportedFunctionPostgreSQL(model, userId, executeScript);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetImportedFunctionDetailModel GetDetailImportedFunction(int id, CommonEQQRequestModel model, string userId)
        {
            try
            {
                var roleEnum = Constants.EQQRole.ManageFunction;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                // Same role gate. The detail read itself changes nothing.
                var userHasRole = _utilityWrapper.VerifyUserRole(userId, roleEnum, permissionLevel);
                if (!userHasRole)
                {
                    var errorMsg = $"Requires role level '{Utility.GetEnumDescription(roleEnum)} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(errorMsg);
                }
                
                return GetDetailImportedFunctionPostgreSQL(id, model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public override UpdateImportedFunctionModel UpdateImportedFunction(ImportFunctionBindingModel model, string userId)
        {
            try
            {
                var roleEnum = Constants.EQQRole.ManageFunction;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                // Same role gate. The update may drop and recreate the live function and rewrite
                // its catalog rows.
                var userHasRole = _utilityWrapper.VerifyUserRole(userId, roleEnum, permissionLevel);
                if (!userHasRole)
                {
                    var errorMsg = $"Requires role level '{Utility.GetEnumDescription(roleEnum)} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(errorMsg);
                }
                
                return UpdateImportedFunctionPostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public override CreateFunctionCategoryResponse AddFunctionCategory(CreateFunctionCategoryRequest model)
        {
            try
            {
                return AddFunctionCategoryPostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public override bool UpdateFunctionStatus(ImportFunctionBindingModel model)
        {
            try
            {
                return UpdateFunctionStatusPostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        private GetFunctionsModel GetBuiltInFunctionsPostgreSQL(QueryModel model)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // Loads functions with their parameters and category tags in one query.
                // DatabaseTypes is matched with Contains, so a row whose type list is
                // "SQLServer,PostgreSQL" is included, as is one holding only "PostgreSQL".
                var query = ent.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters)
                .Include(f => f.tQQSQLFunctionCatTags.Select(ct => ct.tQQSQLFunctionCategory))
                .Where(f => f.DatabaseTypes.Contains("PostgreSQL")).AsQueryable();
                
                // Add sorting
                if (model.Order != null)
                {
                    // Sorting by category uses each function's alphabetically first category name
                    // as the key, and a function with no tags gets a null key. Type is compared
                    // lowercased, so any value other than asc sorts descending.
                    if (model.Order.FieldName == "FunctionCategory")
                    {
                        query = model.Order.Type.ToLower() == "asc"
                            ? query.OrderBy(f => f.tQQSQLFunctionCatTags.OrderBy(ct => ct.tQQSQLFunctionCategory.FunctionCategory)
                                .Select(ct => ct.tQQSQLFunctionCategory.FunctionCategory).FirstOrDefault())
                            : query.OrderByDescending(f => f.tQQSQLFunctionCatTags.OrderBy(ct => ct.tQQSQLFunctionCategory.FunctionCategory)
                                .Select(ct => ct.tQQSQLFunctionCategory.FunctionCategory).FirstOrDefault());
                    }
                    else
                    {
                        // Any other field is sorted through Dynamic LINQ with a string such as
                        // "FunctionName desc". FieldName must therefore name a property of
                        // tQQSQLFunction, and Type must be a direction Dynamic LINQ accepts.
                        query = query.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                    }
                }
                else
                {
                    // Without an order, rows come back by FunctionId, so paging stays stable
                    // between calls.
                    query = query.OrderBy(s => s.FunctionId);
                }

                // Add filtering
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var conditions = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Filters with an empty value were skipped above. DatabaseId,
                            // FunctionCategory and all other fields each take a different path
                            // below.
                            if (filter.FieldName == "DatabaseId")
                            {
                                // Filter by specific database
                                int.TryParse(filter.FilterValue, out int dbId);
                                // A FilterValue that is not a number leaves dbId at 0 after
                                // TryParse. Only an active database is accepted; otherwise the
                                // else branch keeps only global functions.
                                var selectedDb = ent.tQQDatabases.Where(s => s.DatabaseId == dbId && s.IsActive).FirstOrDefault();
                                if (selectedDb != null)
                                {
                                    // For databases, filter by exact match on Catalog (Database) and Schema
                                    // SQLCatalog corresponds to the 'Database' field, SQLSchema to the 'Schema' field
                                    // Global functions (both null) should always be included
                                    var dbCondition = $@"((SQLCatalog == null && SQLSchema == null) || (SQLCatalog == ""{selectedDb.Database.Replace("\"", "\\\"")}"" && SQLSchema == ""{selectedDb.Schema.Replace("\"", "\\\"")}""))";
                                    // The database and schema names are placed inside Dynamic LINQ
                                    // string literals, so each embedded double quote is given a
                                    // backslash first. Global functions, with both columns null,
                                    // pass alongside exact catalog and schema matches.
                                    conditions.Add(dbCondition);
                                }
                                else
                                {
                                    // If database not found, show only global functions
                                    conditions.Add("SQLCatalog == null && SQLSchema == null");
                                }
                            }
                            else if (filter.FieldName == "FunctionCategory")
                            {
                                // Handle multi-category filtering by splitting on comma and checking if function has any of those categories
                                List<string> categories = filter.FilterValue.Split(',').Select(s => s.Trim().ToLower()).Where(s => !string.IsNullOrEmpty(s)).ToList();
                                
                                // Category terms are trimmed, lowercased and matched as
                                // substrings, and a function passes if any of its tags matches any
                                // term: "math, str" keeps functions tagged Mathematics or String.
                                // This filter is applied straight to the query instead of being
                                // added to conditions, so it still combines with the others by
                                // AND.
                                if (categories.Any())
                                {
                                    query = query.Where(f => f.tQQSQLFunctionCatTags.Any(ct =>
                                        categories.Any(term => ct.tQQSQLFunctionCategory.FunctionCategory.ToLower().Contains(term))));
                                }
                            }
                            else
                            {
                                // Every other field is turned into a Dynamic LINQ condition string
                                // by GetWhereConditionString for the tQQSQLFunction type.
                                var condition = Helpers.Utility.GetWhereConditionString(typeof(tQQSQLFunction), filter.FieldName, filter.FilterValue, null);
                                conditions.Add(condition);
                            }
                        }
                    }

                    if (conditions.Count > 0)
                    {
                        // All string conditions must hold at once; two filters give "cond1 AND
                        // cond2".
                        var whereClause = string.Join(" AND ", conditions);
                        query = query.Where(whereClause);
                    }
                }

                // The total is counted after filtering but before paging, so TotalItems reflects
                // all matches, not the page size.
                var totalItem = query.Count();
                if (!model.GetAll)
                {
                    // Page is 1-based: Page 3 with Count 20 skips 40 rows and takes the next 20.
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                else
                {
                    // With GetAll, the whole filtered set is returned and the reported page is
                    // forced to 1. ItemPerPage still echoes model.Count.
                    model.Page = 1;
                }

                // The page is materialised first, so the projection below, including the sorting
                // of category names, runs in memory over the loaded navigation collections.
                var listData = query.ToList();
                var listResponseData = listData.Select(f => new GetFunctionModel
                {
                    FunctionId = f.FunctionId,
                    Categories = f.tQQSQLFunctionCatTags.Select(ct => ct.tQQSQLFunctionCategory.FunctionCategory).OrderBy(c => c).ToList(),
                    FunctionCategoryIds = f.tQQSQLFunctionCatTags.Select(ct => ct.FunctionCategoryId).ToList(),
                    FunctionName = f.FunctionName,
                    DatabaseTypes = f.DatabaseTypes,
                    ParameterTypes = f.tQQSQLFunctionParameters.Select(p => new FunctionParameter
                    {
                        ParameterName = p.ParameterName,
                        DataType = p.DataType,
                        ParameterType = p.ParameterType,
                        IsRequired = p.IsRequired
                    }).ToList(),
                    WrapperTemplate = f.WrapperTemplate,
                    IsScalar = f.IsScalar,
                    Description = f.Description,
                    IsActive = f.IsActive
                }).ToList();

                // Fills ReturnType for the rows on this page from the live pg_proc catalog. An
                // entry with no matching public function keeps ReturnType unset.
                FunctionReturnTypeMapping(listResponseData);


                return new GetFunctionsModel
                {
                    Data = listResponseData,
                    ItemPerPage = model.Count,
                    TotalItems = totalItem,
                    CurrentPage = model.Page
                };
            }
        }

        private GetFunctionCategoriesModel GetFunctionCategoriesPostgreSQL(QueryModel model)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // Category listing follows the same order, filter and paging steps as the function
                // listing, without its special cases.
                var query = ent.tQQSQLFunctionCategorys.AsQueryable();
                
                // Add sorting
                if (model.Order != null)
                {
                    // Dynamic LINQ sort string such as "FunctionCategory asc". FieldName must be a
                    // property of tQQSQLFunctionCategory.
                    query = query.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    query = query.OrderBy(s => s.FunctionCategoryId);
                }

                // Add filtering
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var conditions = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Each non-empty filter becomes a Dynamic LINQ condition for
                            // tQQSQLFunctionCategory.
                            var condition = Helpers.Utility.GetWhereConditionString(typeof(tQQSQLFunctionCategory), filter.FieldName, filter.FilterValue, null);
                            conditions.Add(condition);
                        }
                    }

                    if (conditions.Count > 0)
                    {
                        // Several conditions are joined with AND; a single one is applied as it
                        // is.
                        if (conditions.Count > 1)
                        {
                            var whereClause = string.Join(" AND ", conditions);
                            query = query.Where(whereClause);
                        }
                        else
                        {
                            query = query.Where(conditions[0]);
                        }
                    }
                }

                // Counted after filters and before Skip/Take, as in the function listing.
                var totalItem = query.Count();
                if (!model.GetAll)
                {
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                else
                {
                    model.Page = 1;
                }

                // AsEnumerable runs the paged query first, so AutoMapper's static Mapper maps
                // loaded entities in memory instead of being translated to SQL.
                var listData = query.AsEnumerable().Select(f => Mapper.Map<GetFunctionCategoryModel>(f)).ToList();

                return new GetFunctionCategoriesModel
                {
                    Data = listData,
                    ItemPerPage = model.Count,
                    TotalItems = totalItem,
                    CurrentPage = model.Page
                };
            }
        }
        
        private void FunctionReturnTypeMapping(List<GetFunctionModel> listData)
        {
            // An empty page needs no lookup, which also keeps the query from being built with an
            // empty IN list.
            if (listData == null || listData.Count == 0) return;
            var functionNames = listData.Select(x => x.FunctionName).ToList();
            // Reads return types from pg_proc, for functions in the public schema only.
            // format_type gives readable names such as integer or text, and {0} is later replaced
            // with one placeholder per name.
            var sql = "SELECT p.proname AS FunctionName, pg_catalog.format_type(p.prorettype, NULL) AS ReturnType " +
                      "FROM pg_proc p " +
                      "JOIN pg_namespace n ON p.pronamespace = n.oid " +
                      "WHERE n.nspname = 'public' AND p.proname IN ({0});";

            var parameters = new List<object>();
            for (int i = 0; i < functionNames.Count; i++)
            {
                parameters.Add(functionNames[i]);
            }
            
            // Add parameter placeholders
            var paramList = string.Join(",", functionNames.Select((f, i) => $"@p{i}"));
            // For the names [calc_a, calc_b], the clause becomes IN (@p0,@p1), and the parameters
            // array carries the names in the same order.
            sql = string.Format(sql, paramList);

            // PostgreSQL allows overloads that share a name, so rows are grouped by name and the
            // first row's return type is kept for each. The dictionary lookup below is
            // case-sensitive on the exact catalog name.
            var returnTypeResults = _executor.ExecuteRawQuery<FunctionReturnTypeResult>(sql, parameters.ToArray())
                .GroupBy(x => x.FunctionName)
                .ToDictionary(
                g => g.Key,
                g => g.First().ReturnType);

            foreach (var func in listData)
            {
                if (returnTypeResults.TryGetValue(func.FunctionName, out var returnType))
                {
                    func.ReturnType = returnType;
                }
            }
        }
        
        #region Import & Create Functions
        
        private ImportedFunctionInfoModel GetImportFunctionInfoFromUploadFilePostgreSQL(ImportFunctionBindingModel model, string userId)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // The user must exist with LockoutEnabled false; a user with lockout set is
                // rejected as inactive.
                var userAdmin = ent.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (userAdmin == null) throw new InvalidOperationException("User Id is not found or inactive.");

                // The selected database must exist and be active, even though this preview writes
                // nothing.
                var database = ent.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive);
                if (database == null) throw new InvalidOperationException("Database Id is not found or inactive.");

                // For an existing function (non-zero FunctionId), the preview refuses as soon as
                // any relation row references it. This matches the update path, which blocks
                // script changes on functions in use.
                if (model.FunctionId != 0)
                {
                    var isInUse = ent.tQQSQLFunctionRelations.Any(r => r.FunctionId == model.FunctionId);
                    if (isInUse) throw new Exception("Function is currently in use and cannot be updated");
                }
                
                // Extract text content from binary data
                var scriptContent = model.Data != null ? Utility.ReadTextFromBinary(model.Data) : string.Empty;
                
                // Clean script for storage
                var cleanedScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(scriptContent);
                
                // Remove DROP FUNCTION statements
                cleanedScript = RemoveDropFunctionStatements(cleanedScript);
                
                // Format SQL script for better readability
                cleanedScript = FormatSqlScript(cleanedScript);
                
                // The parser reads the cleaned and formatted script. The name, arguments and
                // errors it reports refer to that text, which is also what the preview returns as
                // FunctionContent.
                var parser = new PostgreSQLFunctionParser(cleanedScript);
                parser.ParseFromScript();

                // Any parser error aborts the preview, with all messages joined by "; ".
                if (parser.result.ErrorMsgs?.Any() == true)
                    throw new InvalidOperationException(string.Join("; ", parser.result.ErrorMsgs));
                // The 64-character limit is checked on the parsed name as written, including any
                // schema prefix, before that prefix is removed.
                if (parser.result.TechnicalImportedFunctionName.Length > 64)
                    throw new InvalidOperationException("Technical name of this function exceeds limit length 64. Please shorten your function name.");

                // Remove schema prefix and check for duplicates with the actual function name
                var technicalFunctionName = System.Text.RegularExpressions.Regex.Replace(parser.result.TechnicalImportedFunctionName, @"^\w+\.", "");
                
                // Check for duplicates with appropriate case - lowercase unless HasQuotes
                var functionNameForComparison = parser.result.HasQuotes ? technicalFunctionName : technicalFunctionName.ToLower();
                
                // The duplicate check compares the name without its schema, lowercased unless the
                // parser found quotes, and ignores the function's own row: public.Calc_Tax is
                // compared as calc_tax. Here a clash only produces a warning; creation turns the
                // same clash into an error.
                var alreadyExist = ent.tQQSQLFunctions.Any(a => a.FunctionName.Equals(functionNameForComparison) && a.FunctionId != model.FunctionId);
                
                // Extract description from comments in the script
                var extractedDescription = ExtractDescriptionFromScript(scriptContent);
                
                // FunctionName keeps the parser's full name, including any schema. The description
                // comes from the raw upload rather than the cleaned script.
                var result = new ImportedFunctionInfoModel
                {
                    FunctionName = parser.result.TechnicalImportedFunctionName,
                    FunctionArguments = parser.result.FunctionArguments,
                    FunctionContent = cleanedScript,
                    FunctionDescr = extractedDescription
                };
                if (alreadyExist)
                {
                    result.HasWarning = true;
                    result.WarningMessage = "This technical name already exists on either database or function management table.";
                }
                
                return result;
            }
        }
        
        private CreateImportedFunctionModel CreateImportedFunctionPostgreSQL(ImportFunctionBindingModel model, string userId, bool executeScript = true)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // Create rejects unknown or locked-out users with a plain Exception, where the
                // preview uses InvalidOperationException.
                var userAdmin = ent.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (userAdmin == null) throw new Exception("User Id is not found or inactive.");

                // Extract text content from binary data
                var scriptContent = model.Data != null ? Utility.ReadTextFromBinary(model.Data) : string.Empty;
                
                // Only clean script for storage, don't remove newlines to preserve function structure
                var cleanedScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(scriptContent);
                
                // Remove DROP FUNCTION statements
                cleanedScript = RemoveDropFunctionStatements(cleanedScript);
                
                // Format SQL script for better readability
                cleanedScript = FormatSqlScript(cleanedScript);
                
                var result = new CreateImportedFunctionModel();
                
                // Early validation for scalar functions only
                if (!IsScalarFunctionPostgreSQL(cleanedScript))
                {
                    // Scalar detection runs on the cleaned script before parsing, so a function
                    // declared RETURNS TABLE(...) fails here.
                    throw new Exception("Only support for scalar functions");
                }
                
                // Parsed only after the scalar check; parser errors are joined with ";" and
                // thrown.
                var parser = new PostgreSQLFunctionParser(cleanedScript);
                parser.ParseFromScript();

                if (parser.result.ErrorMsgs?.Any() == true)
                    throw new Exception(string.Join(";", parser.result.ErrorMsgs));
                
                // Extract technical function name
                var technicalFunctionName = !string.IsNullOrWhiteSpace(model.FunctionName)
                    ? model.FunctionName
                    : parser.result.TechnicalImportedFunctionName;

                // Validate name length using the raw extracted function name before case conversion
                if (technicalFunctionName.Length > 64)
                    throw new Exception("Technical name of this function exceeds limit length 64. Please shorten your function name.");
                
                // Remove schema prefix and check for duplicates with the base function name
                var unquotedFunctionName = System.Text.RegularExpressions.Regex.Replace(technicalFunctionName, @"^\w+\.", "");
                
                // Check for duplicates with appropriate case - lowercase unless HasQuotes
                var functionNameForComparison = parser.result.HasQuotes ? unquotedFunctionName : unquotedFunctionName.ToLower();
                
                // A name given in model.FunctionName takes priority over the parsed one. After the
                // 64-character check, the schema prefix is cut and the case is folded unless
                // quoted, and the result must not match another function's stored name.
                var alreadyExist = ent.tQQSQLFunctions.Any(a => a.FunctionName.Equals(functionNameForComparison) && a.FunctionId != model.FunctionId);
                if (alreadyExist) throw new Exception("This technical name already exists on either database or function management table.");

                // Preserve case if original had double quotes
                string functionName = parser.result.HasQuotes ? unquotedFunctionName : unquotedFunctionName.ToLower();
                
                // Initialize variables for database-specific processing
                string database = null;
                // Database and schema stay null for a global function. Those nulls are what the
                // listing filter and the detail view treat as global.
                string schema = null;
                bool requiresDbSpecific = false;
                
                // Only append database suffix for database-specific functions
                if (!model.IsGlobalFunction)
                {
                    // For a database-specific function, the selected database must be active,
                    // because its name supplies the suffix.
                    var usingDatabase = ent.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive);
                    if (usingDatabase == null) throw new Exception("Database Id is not found or inactive.");

                    // Every non-word character in the database name becomes an underscore.
                    // Database sales-db gives the suffix _sales_db, so calc_tax is stored and
                    // created as calc_tax_sales_db.
                    var sanitizedDbName = System.Text.RegularExpressions.Regex.Replace(usingDatabase.Database, @"[^\w]", "_");
                    var dbName = $"_{sanitizedDbName}";
                    // Preserve case when HasQuotes is true
                    functionName = (parser.result.HasQuotes ? unquotedFunctionName : unquotedFunctionName.ToLower()) + dbName;
                    
                    // Catalog and schema are copied from the database row so that the listing's
                    // DatabaseId filter can match this function to that database.
                    database = usingDatabase.Database;
                    schema = usingDatabase.Schema;
                    requiresDbSpecific = true;

                    // Check for duplicate function names
                    alreadyExist = ent.tQQSQLFunctions.Any(a => a.FunctionName.Equals(functionName) && a.FunctionId != model.FunctionId);
                    // The suffixed name is checked again, because the first check only covered the
                    // bare name.
                    if (alreadyExist) throw new Exception("This technical name already exists on either database or function management table.");
                }

                // Create the function in the target database if SQL content is provided
                if (!string.IsNullOrWhiteSpace(cleanedScript))
                {
                    // Replace function name with the final name and ensure schema qualification
                    cleanedScript = ReplaceFunctionNameInScriptPostgreSQL(cleanedScript, functionName, parser.result.HasQuotes);
                    
                    // Ensure the script is properly cleaned before storing
                    cleanedScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(cleanedScript);
                    
                    // Remove DROP FUNCTION statements
                    cleanedScript = RemoveDropFunctionStatements(cleanedScript);
                    
                    // Format SQL script for better readability
                    cleanedScript = FormatSqlScript(cleanedScript);
                    
                    // Execute the function script if requested or if database-specific version is needed
                    if (executeScript || requiresDbSpecific)
                    {
                        // Drop existing function with case preserved
                        _executor.ExecuteNonQuery($"DROP FUNCTION IF EXISTS \"{functionName}\";");
                        // Create with case preserved if HasQuotes, otherwise use lowercase
                        _executor.ExecuteNonQuery(cleanedScript);
                    }
                }

                // The catalog row is built only after any DROP and CREATE above have run. If
                // executing the script throws, no row is added.
                var importedFunction = new tQQSQLFunction()
                {
                    FunctionName = functionName,
                    WrapperTemplate = BuildSignatureWithNewNamePostgreSQL(parser.result.FunctionSignature, functionName, parser.result.HasQuotes),
                    IsScalar = true,
                    Description = model.FunctionDescr,
                    DatabaseTypes = "PostgreSQL",
                    IsActive = true,
                    SQLCatalog = database,
                    SQLSchema = schema,
                    CreatedDate = DateTime.Now,
                    CreatedBy = userAdmin.UserName,

                    tQQSQLFunctionSyntaxs = new List<tQQSQLFunctionSyntax>
                    {
                        new tQQSQLFunctionSyntax()
                        {
                            // SyntaxTemplate is public. followed by the wrapper template, with
                            // each :name parameter turned into a numbered placeholder, such as
                            // public.calc_tax_sales_db({0}, {1}). FunctionContent holds the
                            // renamed and re-cleaned script.
                            DatabaseType = "PostgreSQL",
                            SyntaxTemplate = $"public.{ConvertParamsToPlaceholders(BuildSignatureWithNewNamePostgreSQL(parser.result.FunctionSignature, functionName, parser.result.HasQuotes), parser.result.HasQuotes)}",
                            FunctionContent = cleanedScript // Use the final content with actual function name
                        }
                    },

                    tQQSQLFunctionParameters = new List<tQQSQLFunctionParameter>()
                };
                // One parameter row is added per parsed argument, each typed as Column and
                // required, keeping the parser's ParameterOrder.
                var functionArgs = parser.result.FunctionArguments;
                foreach (var functionArg in functionArgs)
                {
                    importedFunction.tQQSQLFunctionParameters.Add(new tQQSQLFunctionParameter()
                    {
                        ParameterName = functionArg.ParameterName,
                        ParameterType = "Column",
                        DataType = functionArg.DataType,
                        IsRequired = true,
                        ParameterOrder = functionArg.ParameterOrder
                    });
                }

                // A null category list adds no tags.
                foreach (var functionCategoryId in model.FunctionCategoryIds ?? new List<int>())
                {
                    importedFunction.tQQSQLFunctionCatTags.Add(new tQQSQLFunctionCatTag()
                    {
                        FunctionCategoryId = functionCategoryId
                    });
                }

                ent.tQQSQLFunctions.Add(importedFunction);
                // After SaveChanges, the generated FunctionId is set on the entity, and the result
                // returns it.
                ent.SaveChanges();

                // Save .sql file to SavedSQLObjectsFolderPath
                var control = ent.tQQControls.FirstOrDefault();
                // The file copy goes to the folder named in the first tQQControls row. It is
                // skipped when there is no such row or no script, and the folder is created on
                // demand.
                if (control != null && !string.IsNullOrEmpty(cleanedScript))
                {
                    if (!System.IO.Directory.Exists(control.SavedSQLObjectsFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(control.SavedSQLObjectsFolderPath);
                    }
                    // File names join the stored function name and the local time to the second,
                    // so saves of one function at different times produce separate files.
                    var sqlFileName = Path.Combine(
                        control.SavedSQLObjectsFolderPath,
                        $"{importedFunction.FunctionName} {DateTime.Now:yyyy-MM-dd HH-mm-ss}.sql");
                    // The text is cleaned once more, then encoded as UTF-8 and written.
                    // File.Create replaces any file of the same name.
                    using (var fs = System.IO.File.Create(sqlFileName))
                    {
                        // Clean script before writing to file
                        var cleanedFileScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(cleanedScript);
                        var info = new UTF8Encoding(true).GetBytes(cleanedFileScript);
                        fs.Write(info, 0, info.Length);
                    }
                }
                
                result.FunctionId = importedFunction.FunctionId;
                return result;
            }
        }
        
        private GetImportedFunctionDetailModel GetDetailImportedFunctionPostgreSQL(int id, CommonEQQRequestModel model, string userId)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // Detail requires an active user and an active database from the request, like the
                // create and update paths.
                var userAdmin = ent.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (userAdmin == null) throw new Exception("User Id is not found or inactive.");

                var database = ent.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null) throw new Exception("Database Id is not found or inactive.");

                // The syntax, parameter and tag collections are loaded eagerly because the steps
                // below read all three.
                var function = ent.tQQSQLFunctions.Include(f => f.tQQSQLFunctionSyntaxs).Include(f => f.tQQSQLFunctionParameters).Include(f => f.tQQSQLFunctionCatTags).FirstOrDefault(s => s.FunctionId == id);
                if (function == null) throw new Exception($"{"Function"} is not found.");

                var syntax = function.tQQSQLFunctionSyntaxs.FirstOrDefault(f => f.DatabaseType == "PostgreSQL");
                // Arguments are rebuilt by parsing the stored PostgreSQL script rather than read
                // from the parameter rows.
                var parser = new Helpers.PostgreSQLFunctionParser(syntax.FunctionContent);
                parser.ParseFromScript();
                var functionArguments = parser.result.FunctionArguments;
                // Each parsed argument takes ParameterType and IsRequired from the stored
                // parameter row with the same name. Unmatched arguments keep the parser's values.
                foreach (var item in functionArguments)
                {
                    var functionBinded = function.tQQSQLFunctionParameters.FirstOrDefault(p => p.ParameterName == item.ParameterName);
                    if (functionBinded != null)
                    {
                        item.ParameterType = functionBinded.ParameterType;
                        item.IsRequired = functionBinded.IsRequired;
                    }
                }

                var functionCategoryIds = function.tQQSQLFunctionCatTags.Select(c => c.FunctionCategoryId);
                // Category names are fetched by the tag ids, which the query turns into an IN
                // list.
                var categories = ent.tQQSQLFunctionCategorys
                    .Where(c => functionCategoryIds.Contains(c.FunctionCategoryId))
                    .Select(c => new GetFunctionCategoryModel
                    {
                        FunctionCategoryId = c.FunctionCategoryId,
                        FunctionCategory = c.FunctionCategory
                    }).ToList();

                // Views that use the function come from relation rows with a SQLViewId, joined to
                // tQQSQLViews. Distinct removes repeats when several relation rows point to one
                // view.
                var refViews = (from fr in ent.tQQSQLFunctionRelations
                                join v in ent.tQQSQLViews on fr.SQLViewId equals v.SQLViewId
                                where fr.FunctionId == id && fr.SQLViewId != null
                                select new FunctionUsageModel
                                {
                                    Id = v.SQLViewId,
                                    Name = v.ViewName,
                                    UsageType = "View",
                                    CreatedDate = v.DateCreated,
                                    CreatedBy = v.CreatedBy
                                }).Distinct().ToList();
                                
                // Queries are found the same way, through SQLExecId and tQQSQLExecs.
                var refQueries = (from fr in ent.tQQSQLFunctionRelations
                                  join q in ent.tQQSQLExecs on fr.SQLExecId equals q.SQLExecId
                                  where fr.FunctionId == id && fr.SQLExecId != null
                                  select new FunctionUsageModel
                                  {
                                      Id = q.SQLExecId,
                                      Name = q.SQLName,
                                      UsageType = "Query",
                                      CreatedDate = q.DateCreated,
                                      CreatedBy = q.CreatedBy
                                  }).Distinct().ToList();
                
             // The name is shown schema-qualified and quoted, such as public."calc_tax". A
             // function with neither catalog nor schema is reported as global.
             return new GetImportedFunctionDetailModel
             {
                 FunctionId = function.FunctionId,
                 FunctionName = $"public.\"{function.FunctionName}\"",
                 IsActive = function.IsActive,
                 Categories = categories,
                 FunctionContent = syntax.FunctionContent,
                 FunctionDescr = function.Description,
                 CreatedBy = function.CreatedBy,
                 ModifiedBy = function.ModifiedBy,
                 DateCreated = function.CreatedDate,
                 ModifiedDate = function.ModifiedDate,
                 FunctionArguments = functionArguments,
                 UsedInViews = refViews,
                 UsedInQueries = refQueries,
                 IsGlobalFunction = string.IsNullOrEmpty(function.SQLCatalog) && string.IsNullOrEmpty(function.SQLSchema),
                 SQLCatalog = function.SQLCatalog,
                 SQLSchema = function.SQLSchema
             };
            }
        }
        
        private UpdateImportedFunctionModel UpdateImportedFunctionPostgreSQL(ImportFunctionBindingModel model, string userId)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                var userAdmin = ent.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (userAdmin == null) throw new Exception("User Id is not found or inactive.");

                // UsingDatabaseId must name an active database even for a global request, because
                // its name is also used to strip a suffix when moving to global scope.
                var database = ent.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive);
                if (database == null) throw new Exception("Database Id is not found or inactive.");

                var function = ent.tQQSQLFunctions.Include(f => f.tQQSQLFunctionSyntaxs).Include(f => f.tQQSQLFunctionParameters).Include(f => f.tQQSQLFunctionCatTags).FirstOrDefault(a => a.FunctionId == model.FunctionId);
                if (function == null) throw new Exception($"{"Function"} is not found.");
                
                // Check if scope is being changed
                bool isGlobalRequested = model.IsGlobalFunction;
                // Target scope: null catalog and schema for global, otherwise the selected
                // database's values.
                string targetDatabase = isGlobalRequested ? null : database.Database;
                string targetSchema = isGlobalRequested ? null : database.Schema;
                
                bool currentlyGlobal = string.IsNullOrEmpty(function.SQLCatalog) && string.IsNullOrEmpty(function.SQLSchema);
                
                // Prevent scope change while function is in use
                bool isInUse = ent.tQQSQLFunctionRelations.Any(r => r.FunctionId == model.FunctionId);
                // The current scope is read from the stored catalog and schema. A move from global
                // to database-specific, or back, counts as a scope change and is refused while any
                // relation row exists.
                bool isScopeChanging = currentlyGlobal != isGlobalRequested;
                
                if (isInUse && isScopeChanging)
                {
                    throw new Exception("Function is currently in use. Cannot change scope (global/database-specific) while function is in use.");
                }

                // Extract text content from binary data
                var scriptContent = model.Data != null ? Utility.ReadTextFromBinary(model.Data) : string.Empty;
                
                // Only clean script for storage, don't remove newlines to preserve function structure
                var cleanedScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(scriptContent);
                
                // Remove DROP FUNCTION statements
                cleanedScript = RemoveDropFunctionStatements(cleanedScript);
                
                // Format SQL script for better readability
                cleanedScript = FormatSqlScript(cleanedScript);

                var result = new UpdateImportedFunctionModel();
                var oldCategoryIds = function.tQQSQLFunctionCatTags.Select(c => c.FunctionCategoryId).ToList();
                var newCategoryIds = model.FunctionCategoryIds ?? new List<int>();
                // Tags are compared by id: old [1,2,3] and new [2,4] give toAdd [4] and toRemove
                // [1,3], and tag 2 is left alone.
                var toAdd = newCategoryIds.Except(oldCategoryIds).ToList();
                var toRemove = oldCategoryIds.Except(newCategoryIds).ToList();

                // The tag entities to delete are collected before new tags are added, so the list
                // holds only existing rows.
                var currentTags = function.tQQSQLFunctionCatTags.Where(c => toRemove.Contains(c.FunctionCategoryId)).ToList();

                foreach (var idToAdd in toAdd)
                {
                    function.tQQSQLFunctionCatTags.Add(new tQQSQLFunctionCatTag() { FunctionCategoryId = idToAdd });
                }
                foreach (var tagToRemove in currentTags)
                {
                    ent.tQQSQLFunctionCatTags.Remove(tagToRemove);
                }

                // Description is set here for both branches; each branch sets it again along with
                // its other fields.
                function.Description = model.FunctionDescr;

                // A non-empty uploaded script replaces the function's definition. Without one,
                // only metadata and possibly the scope change.
                if (!string.IsNullOrEmpty(cleanedScript))
                {
                    // Unlike a metadata-only update, any script change is refused while the
                    // function is in use.
                    var isFunctionInUse = ent.tQQSQLFunctionRelations.Any(r => r.FunctionId == model.FunctionId);
                    if (isFunctionInUse) throw new Exception("Function is currently in use and cannot be updated");
                        
                    if (!IsScalarFunctionPostgreSQL(cleanedScript)) 
                        throw new Exception("Only support for scalar functions");

                    var parser = new PostgreSQLFunctionParser(cleanedScript);
                    parser.ParseFromScript();
                    if (parser.result.ErrorMsgs?.Any() == true)
                        throw new Exception(string.Join(";", parser.result.ErrorMsgs));

                    // Extract technical function name and check for duplicates
                    var technicalFunctionName = !string.IsNullOrWhiteSpace(model.FunctionName)
                        ? model.FunctionName
                        : parser.result.TechnicalImportedFunctionName;

                    // Validate name length using the raw extracted function name before case conversion
                    if (technicalFunctionName.Length > 64)
                        throw new Exception("Technical name of this function exceeds limit length 64. Please shorten your function name.");
                    
                    // Remove schema prefix and quotes
                    var unquotedFunctionName = System.Text.RegularExpressions.Regex.Replace(technicalFunctionName, @"^\w+\.", "")
                        .Replace("\"", "");
                    
                    // The name comes from model.FunctionName if given, else from the parser. The
                    // schema prefix and every double quote are removed before the scope suffix is
                    // applied.
                    string baseFunctionName = unquotedFunctionName;
                    
                    // If this is a database-specific function, we need to handle the suffix properly
                    if (!isGlobalRequested)
                    {
                        var sanitizedDbName = System.Text.RegularExpressions.Regex.Replace(database.Database, @"[^\w]", "_");
                        var suffix = $"_{sanitizedDbName}";
                        
                        // For database-specific scope, the selected database's suffix is appended
                        // unless already present, compared ignoring case. Both calc_tax and
                        // calc_tax_sales_db end up as calc_tax_sales_db.
                        if (unquotedFunctionName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                        {
                            baseFunctionName = unquotedFunctionName; // Keep full name as-is
                        }
                        else
                        {
                            // Add suffix to create the full function name
                            baseFunctionName = unquotedFunctionName + suffix;
                        }
                    }
                    else
                    {
                        // For global functions, check if function name incorrectly has suffix and normalize
                        var sanitizedGlobalDbName = System.Text.RegularExpressions.Regex.Replace(database.Database, @"[^\w]", "_");
                        var globalSuffix = $"_{sanitizedGlobalDbName}";
                        // Going global removes that suffix if present, so calc_tax_sales_db
                        // becomes calc_tax. Only the currently selected database's suffix is
                        // recognised.
                        if (unquotedFunctionName.EndsWith(globalSuffix, StringComparison.OrdinalIgnoreCase))
                        {
                            baseFunctionName = unquotedFunctionName.Substring(0, unquotedFunctionName.Length - globalSuffix.Length);
                        }
                    }
                    
                    // Check for duplicates with appropriate case - lowercase unless HasQuotes
                    var functionNameForComparison = parser.result.HasQuotes ? baseFunctionName : baseFunctionName.ToLower();
                    
                    // The final name, lowercased unless quoted, must not belong to another
                    // function. This check happens before anything is dropped.
                    var isExist = ent.tQQSQLFunctions.Any(a => a.FunctionName.Equals(functionNameForComparison) && a.FunctionId != model.FunctionId);
                    if (isExist) throw new Exception("This technical name already exists on either database or function management table.");

                    // Drop the existing function first
                    _executor.ExecuteNonQuery($"DROP FUNCTION IF EXISTS \"{function.FunctionName}\";");
                    
                    // Replace the actual function name in the script and ensure schema qualification
                    if (!string.IsNullOrWhiteSpace(cleanedScript))
                    {
                        // The function was just dropped under its stored name. The script is now
                        // renamed to the final name, cleaned, stripped of DROP statements and
                        // formatted before it runs.
                        cleanedScript = ReplaceFunctionNameInScriptPostgreSQL(cleanedScript, functionNameForComparison, parser.result.HasQuotes);
                        
                        // Ensure the script is properly cleaned before storing
                        cleanedScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(cleanedScript);
                        
                        // Remove DROP FUNCTION statements
                        cleanedScript = RemoveDropFunctionStatements(cleanedScript);
                        
                        // Format SQL script for better readability
                        cleanedScript = FormatSqlScript(cleanedScript);
                        // If the new CREATE fails, the stored PostgreSQL script is run again to
                        // bring back the dropped function. The original error is then rethrown, so
                        // no catalog change is saved.
                        try
                        {
                            _executor.ExecuteNonQuery(cleanedScript);
                        }
                        catch
                        {
                            // Restore the previous function definition
                            var oldSyntax = function.tQQSQLFunctionSyntaxs.FirstOrDefault(f => f.DatabaseType == "PostgreSQL");
                            if (oldSyntax != null && !string.IsNullOrEmpty(oldSyntax.FunctionContent))
                                _executor.ExecuteNonQuery(oldSyntax.FunctionContent);
                            throw;
                        }
                    }

                    // Ensure function name is properly cased before updating
                    function.FunctionName = functionNameForComparison;
                    // Name, scope, wrapper template, syntax and parameters are updated together
                    // and written by the single SaveChanges below.
                    function.SQLCatalog = targetDatabase;
                    function.SQLSchema = targetSchema;
                    
                    // Generate final wrapper template with correct case
                    var finalWrapperTemplate = BuildSignatureWithNewNamePostgreSQL(parser.result.FunctionSignature, functionNameForComparison, parser.result.HasQuotes);
                    function.WrapperTemplate = finalWrapperTemplate;
                    function.IsScalar = true;
                    function.Description = model.FunctionDescr;
                    function.DatabaseTypes = "PostgreSQL";
                    function.IsActive = model.IsActive;
                    function.ModifiedDate = DateTime.Now;
                    function.ModifiedBy = userAdmin.UserName;
                    
                    var syntax = function.tQQSQLFunctionSyntaxs.FirstOrDefault(f => f.DatabaseType == "PostgreSQL");
                    
                    syntax.DatabaseType = "PostgreSQL";
                    // Same template rule as on create: public. followed by the wrapper template
                    // with its :name parameters numbered.
                    syntax.SyntaxTemplate = $"public.{ConvertParamsToPlaceholders(finalWrapperTemplate, parser.result.HasQuotes)}";
                    syntax.FunctionContent = cleanedScript; // Use updated content with actual function name
                    
                    var paramsFunction = ent.tQQSQLFunctionParameters.Where(p => p.FunctionId == function.FunctionId);
                    // Old parameter rows are removed by query and replaced from the parsed
                    // arguments. Both changes stay pending until SaveChanges.
                    ent.tQQSQLFunctionParameters.RemoveRange(paramsFunction);
                    var newParams = parser.result.FunctionArguments.Select((f, index) => new tQQSQLFunctionParameter()
                    {
                        FunctionId = function.FunctionId,
                        ParameterName = f.ParameterName,
                        ParameterType = "Column",
                        DataType = f.DataType,
                        IsRequired = true,
                        ParameterOrder = f.ParameterOrder
                    }).ToList();
                    
                    ent.tQQSQLFunctionParameters.AddRange(newParams);
                    
                    // final save
                    ent.SaveChanges();
                    
                    // Save .sql file to SavedSQLObjectsFolderPath
                    var control = ent.tQQControls.FirstOrDefault();
                    // As on create, a copy of the new script is written after the save, named by
                    // function name and local time.
                    if (control != null)
                    {
                        if (!System.IO.Directory.Exists(control.SavedSQLObjectsFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(control.SavedSQLObjectsFolderPath);
                        }
                        var sqlFileName = Path.Combine(
                            control.SavedSQLObjectsFolderPath,
                            $"{function.FunctionName} {DateTime.Now:yyyy-MM-dd HH-mm-ss}.sql");
                        using (var fs = System.IO.File.Create(sqlFileName))
                        {
                            // Clean script before writing to file
                            var cleanedFileScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(cleanedScript);
                            var info = new UTF8Encoding(true).GetBytes(cleanedFileScript);
                            fs.Write(info, 0, info.Length);
                        }
                    }
                    
                    // Categories in the response come from the requested ids, which now match the
                    // stored tags.
                    var selectedCategories = ent.tQQSQLFunctionCategorys
                        .Where(c => newCategoryIds.Contains(c.FunctionCategoryId))
                        .Select(c => new GetFunctionCategoryModel
                        {
                            FunctionCategoryId = c.FunctionCategoryId,
                            FunctionCategory = c.FunctionCategory
                        }).ToList();

                    var refViews = (from fr in ent.tQQSQLFunctionRelations
                        join v in ent.tQQSQLViews on fr.SQLViewId equals v.SQLViewId
                        where fr.FunctionId == function.FunctionId && fr.SQLViewId != null
                        select new FunctionUsageModel
                        {
                            Id = v.SQLViewId,
                            Name = v.ViewName,
                            UsageType = "View",
                            CreatedDate = v.DateCreated,
                            CreatedBy = v.CreatedBy
                        }).Distinct().ToList();
                
                    var refQueries = (from fr in ent.tQQSQLFunctionRelations
                        join q in ent.tQQSQLExecs on fr.SQLExecId equals q.SQLExecId
                        where fr.FunctionId == function.FunctionId && fr.SQLExecId != null
                        select new FunctionUsageModel
                        {
                            Id = q.SQLExecId,
                            Name = q.SQLName,
                            UsageType = "Query",
                            CreatedDate = q.DateCreated,
                            CreatedBy = q.CreatedBy
                        }).Distinct().ToList();
                    // The returned name is quoted and schema-qualified as in the detail view. The
                    // arguments are the freshly parsed ones, without the stored-row overlay.
                    result.IsSuccess = true;
                    result.FunctionContent = syntax?.FunctionContent;
                    result.FunctionId = function.FunctionId;
                    result.FunctionName = $"public.\"{function.FunctionName}\"";
                    result.Categories = selectedCategories;
                    result.IsActive = function.IsActive;
                    result.FunctionDescr = function.Description;
                    result.CreatedBy = function.CreatedBy;
                    result.ModifiedBy = function.ModifiedBy;
                    result.DateCreated = function.CreatedDate;
                    result.ModifiedDate = function.ModifiedDate;
                    result.FunctionArguments = parser.result.FunctionArguments;
                    result.UsedInViews = refViews;
                    result.UsedInQueries = refQueries;
                }
                else
                {
                    // Handle update without new SQL content
                    function.Description = model.FunctionDescr;
                    // Without a new script, metadata is updated even for a function in use; a
                    // scope change in that case was already refused above.
                    function.DatabaseTypes = "PostgreSQL";
                    function.IsActive = model.IsActive;
                    function.ModifiedDate = DateTime.Now;
                    function.ModifiedBy = userAdmin.UserName;
                    
                    // Handle scope changes for Update Syntax
                    if (isScopeChanging)
                    {
                        // A scope change without a new script recreates the function from its
                        // stored script under the new name.
                        var existingSyntax = function.tQQSQLFunctionSyntaxs.FirstOrDefault(f => f.DatabaseType == "PostgreSQL");
                        
                        if (existingSyntax != null && !string.IsNullOrEmpty(existingSyntax.FunctionContent))
                        {
                            var parser = new PostgreSQLFunctionParser(existingSyntax.FunctionContent);
                            parser.ParseFromScript();
                            
                            // If the stored script does not parse, these steps are skipped. The
                            // stored catalog and schema then keep their old values, because the
                            // else branch below is not taken.
                            if (parser.result.ErrorMsgs?.Any() != true)
                            {
                                // Logic for drop and create
                                var nameInSyntax = parser.result.TechnicalImportedFunctionName;
                                // The parsed name is used as written. The suffix rules match the
                                // script branch: the selected database's suffix is added for
                                // database-specific scope and removed for global scope.
                                string requestedFunctionName = nameInSyntax;
                                
                                // If this is a database-specific function, ensure the suffix is present
                                if (!isGlobalRequested)
                                {
                                    var sanitizedDbName = System.Text.RegularExpressions.Regex.Replace(database.Database, @"[^\w]", "_");
                                    var suffix = $"_{sanitizedDbName}";
                                    
                                    if (nameInSyntax.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                                    {
                                        requestedFunctionName = nameInSyntax; // Keep full name as-is
                                    }
                                    else
                                    {
                                        // Add suffix to create the full function name
                                        requestedFunctionName = nameInSyntax + suffix;
                                    }
                                }
                                else
                                {
                                    // For global functions, check if function name incorrectly has suffix and normalize
                                    var sanitizedGlobalDbName = System.Text.RegularExpressions.Regex.Replace(database.Database, @"[^\w]", "_");
                                    var globalSuffix = $"_{sanitizedGlobalDbName}";
                                    if (nameInSyntax.EndsWith(globalSuffix, StringComparison.OrdinalIgnoreCase))
                                    {
                                        requestedFunctionName = nameInSyntax.Substring(0, nameInSyntax.Length - globalSuffix.Length);
                                    }
                                }
                                
                                // Check for duplicates with appropriate case - lowercase unless HasQuotes
                                var functionNameForComparison = parser.result.HasQuotes ? requestedFunctionName : requestedFunctionName.ToLower();
                                
                                // The duplicate check runs on the new name before the old function
                                // is dropped.
                                var alreadyExist = ent.tQQSQLFunctions.Any(a => a.FunctionName.Equals(functionNameForComparison) && a.FunctionId != model.FunctionId);
                                if (alreadyExist) throw new Exception("This technical name already exists on either database or function management table.");
                                
                                // Drop old
                                _executor.ExecuteNonQuery($"DROP FUNCTION IF EXISTS public.\"{function.FunctionName}\"");
                                
                                // Create new
                                var updatedScript = ReplaceFunctionNameInScriptPostgreSQL(existingSyntax.FunctionContent, requestedFunctionName, parser.result.HasQuotes);
                                
                                // Ensure the script is properly cleaned before storing
                                updatedScript = Helpers.PostgreSQLFunctionParser.CleanScriptForStorage(updatedScript);
                                
                                // The old function was just dropped by its stored name in public.
                                // The renamed script runs now; on failure, the stored script is
                                // run again and the error is rethrown.
                                try
                                {
                                    _executor.ExecuteNonQuery(updatedScript);
                                }
                                catch
                                {
                                    // Restore the previous function definition
                                    _executor.ExecuteNonQuery(existingSyntax.FunctionContent);
                                    throw;
                                }
                                // The stored name follows the parser's quoting rule. The wrapper
                                // template and the syntax row are rebuilt from the parsed
                                // signature and the renamed script.
                                function.FunctionName = parser.result.HasQuotes ? requestedFunctionName : requestedFunctionName.ToLower();
                                function.SQLCatalog = targetDatabase;
                                function.SQLSchema = targetSchema;
                                
                                // Generate final wrapper template with correct case
                                var finalWrapperTemplate = BuildSignatureWithNewNamePostgreSQL(parser.result.FunctionSignature, requestedFunctionName, parser.result.HasQuotes);
                                function.WrapperTemplate = finalWrapperTemplate;
                                
                                // The syntax template is the wrapper template with its :name
                                // parameters numbered.
                                existingSyntax.SyntaxTemplate = ConvertParamsToPlaceholders(finalWrapperTemplate, parser.result.HasQuotes);
                                existingSyntax.FunctionContent = updatedScript;
                            }
                        }
                    }
                    else
                    {
                        // If scope isn't changing, just update DB references
                        function.SQLCatalog = targetDatabase;
                        // When the scope stays the same, catalog and schema are set to the target
                        // values without renaming or recreating the function.
                        function.SQLSchema = targetSchema;
                    }
                    
                    // Re-fetch or use existing to fill result
                    var syntax = function.tQQSQLFunctionSyntaxs.FirstOrDefault(f => f.DatabaseType == "PostgreSQL");
                    // Parameter rows are rebuilt from the stored script in this branch too, so
                    // they follow the current definition whenever it parses.
                    if (syntax != null && !string.IsNullOrEmpty(syntax.FunctionContent))
                    {
                        var parser = new PostgreSQLFunctionParser(syntax.FunctionContent);
                        parser.ParseFromScript();
                        if (parser.result.ErrorMsgs?.Any() != true)
                        {
                             var functionParams = ent.tQQSQLFunctionParameters.Where(p => p.FunctionId == function.FunctionId);
                             ent.tQQSQLFunctionParameters.RemoveRange(functionParams);
                             
                             var newParams = parser.result.FunctionArguments.Select((f, index) => new tQQSQLFunctionParameter()
                             {
                                 FunctionId = function.FunctionId,
                                 ParameterName = f.ParameterName,
                                 ParameterType = "Column",
                                 DataType = f.DataType,
                                 IsRequired = true,
                                 ParameterOrder = f.ParameterOrder
                             }).ToList();
                             ent.tQQSQLFunctionParameters.AddRange(newParams);
                        }
                    }
                    
                    // One SaveChanges writes the tag, metadata, scope, syntax and parameter
                    // changes from this branch.
                    ent.SaveChanges();
                    
                    var selectedCategories = ent.tQQSQLFunctionCategorys
                        .Where(c => newCategoryIds.Contains(c.FunctionCategoryId))
                        .Select(c => new GetFunctionCategoryModel
                        {
                            FunctionCategoryId = c.FunctionCategoryId,
                            FunctionCategory = c.FunctionCategory
                        }).ToList();

                    // The response arguments are parsed from the stored script and overlaid with
                    // the stored parameter rows by name, as in the detail view.
                    var syntaxResult = function.tQQSQLFunctionSyntaxs.FirstOrDefault(f => f.DatabaseType == "PostgreSQL");
                    List<FunctionArgument> functionArguments = new List<FunctionArgument>();

                    if (syntaxResult != null && !string.IsNullOrEmpty(syntaxResult.FunctionContent))
                    {
                        var parser = new Helpers.PostgreSQLFunctionParser(syntaxResult.FunctionContent);
                        parser.ParseFromScript();
                        functionArguments = parser.result.FunctionArguments;

                        foreach (var arg in functionArguments)
                        {
                            var param = function.tQQSQLFunctionParameters.FirstOrDefault(p => p.ParameterName == arg.ParameterName);
                            if (param != null)
                            {
                                arg.ParameterType = param.ParameterType;
                                arg.IsRequired = param.IsRequired;
                            }
                        }
                    }

                    var refViews = (from fr in ent.tQQSQLFunctionRelations
                        join v in ent.tQQSQLViews on fr.SQLViewId equals v.SQLViewId
                        where fr.FunctionId == function.FunctionId && fr.SQLViewId != null
                        select new FunctionUsageModel
                        {
                            Id = v.SQLViewId,
                            Name = v.ViewName,
                            UsageType = "View",
                            CreatedDate = v.DateCreated,
                            CreatedBy = v.CreatedBy
                        }).Distinct().ToList();
                
                    var refQueries = (from fr in ent.tQQSQLFunctionRelations
                        join q in ent.tQQSQLExecs on fr.SQLExecId equals q.SQLExecId
                        where fr.FunctionId == function.FunctionId && fr.SQLExecId != null
                        select new FunctionUsageModel
                        {
                            Id = q.SQLExecId,
                            Name = q.SQLName,
                            UsageType = "Query",
                            CreatedDate = q.DateCreated,
                            CreatedBy = q.CreatedBy
                        }).Distinct().ToList();

                    result.IsSuccess = true;
                    result.FunctionContent = syntaxResult?.FunctionContent;
                    result.FunctionId = function.FunctionId;
                    result.FunctionName = $"public.\"{function.FunctionName}\"";
                    result.Categories = selectedCategories;
                    result.IsActive = function.IsActive;
                    result.FunctionDescr = function.Description;
                    result.CreatedBy = function.CreatedBy;
                    result.ModifiedBy = function.ModifiedBy;
                    result.DateCreated = function.CreatedDate;
                    result.ModifiedDate = function.ModifiedDate;
                    result.FunctionArguments = functionArguments;
                    result.UsedInViews = refViews;
                    result.UsedInQueries = refQueries;
                }

                return result;
            }
        }

        private CreateFunctionCategoryResponse AddFunctionCategoryPostgreSQL(CreateFunctionCategoryRequest model)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // A null request or blank name is refused before any query runs.
                if (model == null || string.IsNullOrWhiteSpace(model.FunctionCategory))
                    throw new InvalidOperationException("Category name is required");

                // An existing category with exactly this name is returned instead of adding a
                // second one. This lets BulkImportExistingFunctions ask for "General" on every
                // run.
                var existingCategory = ent.tQQSQLFunctionCategorys
                    .FirstOrDefault(c => c.FunctionCategory == model.FunctionCategory);

                if (existingCategory != null)
                {
                    return new CreateFunctionCategoryResponse
                    {
                        FunctionCategoryId = existingCategory.FunctionCategoryId,
                        FunctionCategory = existingCategory.FunctionCategory
                    };
                }

                var newCategory = new tQQSQLFunctionCategory
                {
                    FunctionCategory = model.FunctionCategory,
                    CreatedDate = DateTime.Now
                };

                ent.tQQSQLFunctionCategorys.Add(newCategory);
                // FunctionCategoryId is filled in by SaveChanges and then returned.
                ent.SaveChanges();

                return new CreateFunctionCategoryResponse
                {
                    FunctionCategoryId = newCategory.FunctionCategoryId,
                    FunctionCategory = newCategory.FunctionCategory
                };
            }
        }

        private bool UpdateFunctionStatusPostgreSQL(ImportFunctionBindingModel model)
        {
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                var function = ent.tQQSQLFunctions.FirstOrDefault(f => f.FunctionId == model.FunctionId);
                if (function == null) throw new Exception($"{"Function"} is not found.");

                // The status cannot change while any view or query references the function.
                var isInUse = ent.tQQSQLFunctionRelations.Any(r => r.FunctionId == model.FunctionId);
                if (isInUse) throw new Exception("Function is currently in use and cannot be updated");

                function.IsActive = model.IsActive;
                // Returns whether SaveChanges wrote any row. Setting IsActive to the value it
                // already has can leave nothing to write, which yields false.
                return ent.SaveChanges() > 0;
            }
        }

        private bool IsScalarFunctionPostgreSQL(string script)
        {
            // An empty or blank script is never treated as scalar.
            if (string.IsNullOrWhiteSpace(script)) return false;
            
            // Simple check for scalar functions - looks for RETURNS clause (not RETURNS TABLE)
            var normalizedScript = script.ToLower();
            // The lowercased script must contain returns followed by one of these type names,
            // anywhere in the text. RETURNS integer or RETURNS double precision match, while
            // RETURNS TABLE(...), RETURNS SETOF integer and RETURNS void do not. There is no
            // boundary after the type name, so the match is a prefix match.
            var scalarFunctionPattern = @"returns\s+(smallint|integer|int4|bigint|int8|decimal|numeric|real|float4|double\s+precision|float8|serial|bigserial|char|varchar|text|citext|uuid|date|time|timetz|timestamp|timestamptz|interval|boolean|bool|json|jsonb|bytea|int|float)";
            
            return System.Text.RegularExpressions.Regex.IsMatch(normalizedScript, scalarFunctionPattern, 
                System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
        }
        
        private string RemoveDropFunctionStatements(string script)
        {
            if (string.IsNullOrWhiteSpace(script)) return script;
            
            // Remove (DROP FUNCTION ...;) statements (case-insensitive, handles leading whitespace)
            var dropPattern = @"(?im)^\s*DROP\s+FUNCTION\b[\s\S]*?;\s*\r?\n?";
            // Each statement is matched from the start of a line, optionally indented, through the
            // first semicolon even across lines, together with the whitespace and line break after
            // it. So "DROP FUNCTION IF EXISTS calc(int);" plus its newline disappears entirely.
            var cleanedScript = System.Text.RegularExpressions.Regex.Replace(script, dropPattern, string.Empty);
            
            return cleanedScript;
        }
        
        private string FormatSqlScript(string script)
        {
            if (string.IsNullOrWhiteSpace(script)) return script;
            
            // Remove excessive blank lines (more than one consecutive blank line)
            script = System.Text.RegularExpressions.Regex.Replace(script, @"(\r?\n){3,}", "\r\n\r\n");
            
            // Lines are split on CRLF, CR or LF, and the loop rebuilds the script with AppendLine
            // line endings.
            var lines = script.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var formattedLines = new System.Text.StringBuilder();
            var indentLevel = 0;
            
            foreach (var line in lines)
            {
                // Each line is trimmed and re-indented from scratch. In non-comment lines, the
                // listed keywords and type names are uppercased, while single-quoted strings and
                // double-quoted identifiers are matched first and copied unchanged. An unquoted
                // identifier spelled like a listed word, such as a column named date, is
                // uppercased too.
                var trimmedLine = line.Trim();
                
                // Skip completely empty lines
                if (string.IsNullOrWhiteSpace(trimmedLine))
                {
                    // Every blank line is dropped here, so the formatted script contains none.
                    continue;
                }
                
                // Handle comments - don't process SQL keywords inside comments
                var isComment = trimmedLine.StartsWith("--") || trimmedLine.StartsWith("/*");
                
                // Only process SQL keywords if this is actual SQL code, not a comment
                if (!isComment)
                {
                    // Normalize SQL keywords to uppercase
                    trimmedLine = System.Text.RegularExpressions.Regex.Replace(trimmedLine, @"'(?:[^']|'')*'|""(?:[^""]|"""")*""|\b(CREATE|OR|REPLACE|FUNCTION|RETURNS|LANGUAGE|PLPGSQL|IMMUTABLE|STABLE|VOLATILE|STRICT|SECURITY|DEFINER|INVOKER|AS|BEGIN|END|RETURN|DECLARE|IF|THEN|ELSE|ELSIF|WHILE|LOOP|FOR|FOREACH|CASE|WHEN|SELECT|FROM|WHERE|AND|OR|JOIN|LEFT|RIGHT|INNER|OUTER|FULL|ON|GROUP|ORDER|BY|HAVING|SMALLINT|INTEGER|BIGINT|DECIMAL|NUMERIC|REAL|FLOAT|DOUBLE|PRECISION|SERIAL|BIGSERIAL|CHAR|VARCHAR|TEXT|CITEXT|UUID|DATE|TIME|TIMESTAMP|INTERVAL|BOOLEAN|BOOL|JSON|JSONB|BYTEA)\b", 
                        m => m.Groups[1].Success ? m.Value.ToUpper() : m.Value, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                
                // Adjust indentation based on SQL structure (only for actual SQL code, not comments)
                if (!isComment && System.Text.RegularExpressions.Regex.IsMatch(trimmedLine, @"^\s*\bEND\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    // A line starting with END is outdented before it is written, never below
                    // zero, and a line containing BEGIN indents the lines after it by four spaces.
                    // For BEGIN / x := 1; / END; the middle line gets four spaces and END returns
                    // to none.
                    indentLevel = Math.Max(0, indentLevel - 1);
                }
                
                // Add proper indentation
                var indent = new string(' ', indentLevel * 4);
                formattedLines.AppendLine(indent + trimmedLine);
                
                // Increase indentation after BEGIN (only for actual SQL code, not comments)
                if (!isComment && System.Text.RegularExpressions.Regex.IsMatch(trimmedLine, @"\bBEGIN\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    indentLevel++;
                }
            }
            
            // Trailing line breaks are removed, so the result does not end with a newline.
            return formattedLines.ToString().TrimEnd();
        }

        private string ExtractDescriptionFromScript(string script)
        {
            // Returns null for an empty script, and also when no description, author or create
            // date is found.
            if (string.IsNullOrWhiteSpace(script)) return null;
            
            var lines = script.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var descriptionLines = new System.Text.StringBuilder();
            string author = null;
            string createDate = null;
            
            // Parse lines looking for description patterns
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                
                // Stop at CREATE FUNCTION statement
                if (System.Text.RegularExpressions.Regex.IsMatch(trimmedLine, @"^\s*CREATE\s+(OR\s+REPLACE\s+)?FUNCTION", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    // Only the header before CREATE [OR REPLACE] FUNCTION is read.
                    break;
                }
                
                // Skip separator lines
                if (System.Text.RegularExpressions.Regex.IsMatch(trimmedLine, @"^--\s*=+\s*$"))
                {
                    // Separator lines made of -- followed only by equals signs are ignored.
                    continue;
                }
                
                // Check for Author metadata
                var authorMatch = System.Text.RegularExpressions.Regex.Match(trimmedLine, @"^--\s*Author\s*:\s*(.+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Author and Create date values are kept aside and appended after the description.
                // A later matching line replaces an earlier one.
                if (authorMatch.Success)
                {
                    author = authorMatch.Groups[1].Value.Trim();
                    continue;
                }
                
                // Check for Create date metadata
                var createDateMatch = System.Text.RegularExpressions.Regex.Match(trimmedLine, @"^--\s*Create\s+date\s*:\s*(.+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (createDateMatch.Success)
                {
                    createDate = createDateMatch.Groups[1].Value.Trim();
                    continue;
                }
                
                // Check for explicit Description metadata
                var descMatch = System.Text.RegularExpressions.Regex.Match(trimmedLine, @"^--\s*Description\s*:\s*(.+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // A Description line starts the collection of description text.
                if (descMatch.Success)
                {
                    descriptionLines.AppendLine(descMatch.Groups[1].Value.Trim());
                    continue;
                }
                
                // Collect other comment lines as description (only if we've started collecting)
                if (descriptionLines.Length > 0 && trimmedLine.StartsWith("--"))
                {
                    // Once collection has started, any other non-empty -- comment line is added as
                    // a further description line. Lines without a leading -- are ignored.
                    var commentContent = trimmedLine.Substring(2).Trim();
                    if (!string.IsNullOrEmpty(commentContent))
                    {
                        descriptionLines.AppendLine(commentContent);
                    }
                }
            }
            
            // Build final description
            var result = new System.Text.StringBuilder();
            
            // Add main description
            if (descriptionLines.Length > 0)
            {
                // The description lines stay separated by line breaks, and the metadata follows
                // after " | " separators. The header lines "-- Description: Adds tax", "-- net
                // only" and "-- Author: X" give "Adds tax", a line break, then "net only | Author:
                // X".
                result.Append(descriptionLines.ToString().Trim());
            }
            
            // Add metadata
            if (!string.IsNullOrEmpty(author))
            {
                if (result.Length > 0) result.Append(" | ");
                result.Append($"Author: {author}");
            }
            
            if (!string.IsNullOrEmpty(createDate))
            {
                if (result.Length > 0) result.Append(" | ");
                result.Append($"Created: {createDate}");
            }
            
            return result.Length > 0 ? result.ToString() : null;
        }
        
        private string ReplaceFunctionNameInScriptPostgreSQL(string script, string newFunctionName, bool hasQuotes)
        {
            // Returns the script unchanged when either the script or the new name is blank.
            if (string.IsNullOrWhiteSpace(script) || string.IsNullOrWhiteSpace(newFunctionName)) return script;
            
            // Find and replace just the function name part while preserving the rest
            // Pattern: CREATE [OR REPLACE] FUNCTION [schema.]functionname(...)
            var pattern = @"(?is)\b(CREATE\s+(?:OR\s+REPLACE\s+)?FUNCTION)\s+(?:""?[A-Za-z0-9_]+""?\.)?(""?[A-Za-z0-9_]+""?)";
            
            // The pattern is case-insensitive, with . matching newlines. It captures the CREATE
            // [OR REPLACE] FUNCTION keywords and matches an optional schema prefix and the name,
            // each quoted or not.
            var regex = new System.Text.RegularExpressions.Regex(pattern);
            
            // Replace with proper case handling
            var result = regex.Replace(script, m => {
                // Only the first match is replaced, and the schema prefix is dropped along with
                // the old name. For the name calc_tax_sales_db without quotes, CREATE OR REPLACE
                // FUNCTION public.Calc_Tax(a int) becomes CREATE OR REPLACE FUNCTION
                // calc_tax_sales_db(a int), and the keywords keep the case they were written in.
                var createKeyword = m.Groups[1].Value;
                
                // Format function name based on HasQuotes
                string formattedName = hasQuotes 
                    ? (newFunctionName.StartsWith("\"") && newFunctionName.EndsWith("\"") ? newFunctionName : $"\"{newFunctionName}\"")
                    : newFunctionName.ToLower();
                
                // With quotes, the name is wrapped in double quotes unless it already is; without
                // quotes, it is lowercased.
                return $"{createKeyword} {formattedName}";
            }, 1); // Only replace first occurrence
                
            return result;
        }
        
        private string BuildSignatureWithNewNamePostgreSQL(string originalSignature, string newFunctionName, bool hasQuotes)
        {
            // A blank signature or name returns the original signature unchanged.
            if (string.IsNullOrWhiteSpace(originalSignature) || string.IsNullOrWhiteSpace(newFunctionName)) return originalSignature;
            
            // Find the parameter part from original signature
            var parenIndex = originalSignature.IndexOf('(');
            // When no parenthesis appears after the first character, there is no parameter list to
            // keep, so only the formatted name is returned.
            if (parenIndex <= 0)
            {
                if (hasQuotes)
                {
                    return newFunctionName.StartsWith("\"") && newFunctionName.EndsWith("\"") ? newFunctionName : $"\"{newFunctionName}\"";
                }
                else
                {
                    return newFunctionName.ToLower();
                }
            }
            
            // Everything from the first ( on is kept, and whatever came before it is replaced by
            // the new name. A signature such as public.Calc(:a, :b), with the name calc_sales_db
            // and no quotes, gives calc_sales_db(:a, :b).
            var parameterPart = originalSignature.Substring(parenIndex);
            
            // Format function name based on HasQuotes
            string formattedName = hasQuotes 
                ? (newFunctionName.StartsWith("\"") && newFunctionName.EndsWith("\"") ? newFunctionName : $"\"{newFunctionName}\"")
                : newFunctionName.ToLower();
            
            // Build new signature without schema prefix
            return $"{formattedName}{parameterPart}";
        }
        
        private string ConvertParamsToPlaceholders(string sql, bool hasQuotes)
        {
            if (string.IsNullOrWhiteSpace(sql)) return sql;

            // Quote identifiers with double quotes if fQQ prefix is present
            if (hasQuotes)
            {
                // With quotes, each word starting with fQQ (any case) that does not directly touch
                // a double quote is wrapped in double quotes, so fQQCalc( becomes "fQQCalc"(.
                sql = Regex.Replace(sql,
                    @"(?<!"")(\bfQQ\w+\b)(?!"")",
                    m => $"\"{m.Value}\"",
                    RegexOptions.IgnoreCase);
            }

            // Replace parameter placeholders
            int index = 0;
            // Each :name token is replaced, in order of appearance, by a numbered placeholder from
            // the captured counter: calc(:amount, :rate) becomes calc({0}, {1}).
            var converted = Regex.Replace(sql, @":\w+", m => $"{{{index++}}}");

            return converted;
        }

        public override FunctionUsageResponseModel GetFunctionUsage(int functionId)
        {
            try
            {
                using (var ent = _postgreSQLEQQDbContext.Create())
                {
                    // An unknown id raises an exception here, whereas deletion reports a missing
                    // function in its response.
                    var function = ent.tQQSQLFunctions.FirstOrDefault(f => f.FunctionId == functionId);
                    if (function == null) throw new Exception($"{"Function"} is not found.");

                    var refViews = (from fr in ent.tQQSQLFunctionRelations
                        join v in ent.tQQSQLViews on fr.SQLViewId equals v.SQLViewId
                        where fr.FunctionId == functionId && fr.SQLViewId != null
                        select new FunctionUsageModel
                        {
                            Id = v.SQLViewId,
                            Name = v.ViewName,
                            UsageType = "View",
                            CreatedDate = v.DateCreated,
                            CreatedBy = v.CreatedBy
                        }).Distinct().ToList();

                    var refQueries = (from fr in ent.tQQSQLFunctionRelations
                        join q in ent.tQQSQLExecs on fr.SQLExecId equals q.SQLExecId
                        where fr.FunctionId == functionId && fr.SQLExecId != null
                        select new FunctionUsageModel
                        {
                            Id = q.SQLExecId,
                            Name = q.SQLName,
                            UsageType = "Query",
                            CreatedDate = q.DateCreated,
                            CreatedBy = q.CreatedBy
                        }).Distinct().ToList();

                    // TotalUsageCount is the number of distinct views plus distinct queries, so 2
                    // views and 1 query give 3.
                    return new FunctionUsageResponseModel
                    {
                        FunctionId = functionId,
                        FunctionName = $"public.\"{function.FunctionName}\"",
                        UsedInViews = refViews,
                        UsedInQueries = refQueries,
                        TotalUsageCount = refViews.Count + refQueries.Count
                    };
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override DeleteFunctionResponseModel DeleteImportedFunction(int functionId, string userId)
        {
            try
            {
                using (var ent = _postgreSQLEQQDbContext.Create())
                {
                    // A missing function is reported in the response rather than thrown.
                    var function = ent.tQQSQLFunctions.FirstOrDefault(f => f.FunctionId == functionId);
                    if (function == null)
                    {
                        return new DeleteFunctionResponseModel
                        {
                            IsSuccess = false,
                            Message = "Function not found",
                            CanDelete = false,
                            UsageCount = 0
                        };
                    }

                    // Check if function is being used
                    var usageCount = ent.tQQSQLFunctionRelations.Count(fr => fr.FunctionId == functionId);
                    // Here the count is of relation rows referencing the function, and any such
                    // row blocks deletion.
                    if (usageCount > 0)
                    {
                        return new DeleteFunctionResponseModel
                        {
                            IsSuccess = false,
                            Message = $"Cannot delete function. It is being used in {usageCount} view(s) or query(ies).",
                            CanDelete = false,
                            UsageCount = usageCount
                        };
                    }

                    // The live function is dropped before the catalog rows are removed. Errors
                    // from either step are returned in the response with CanDelete true instead of
                    // being thrown.
                    try
                    {
                        // Drop the function from PostgreSQL database
                        _executor.ExecuteNonQuery($"DROP FUNCTION IF EXISTS \"{function.FunctionName}\";");

                        // Delete related records
                        var functionCategoryTags = ent.tQQSQLFunctionCatTags.Where(fc => fc.FunctionId == functionId);
                        // Dependent tag, parameter and syntax rows are queued for removal together
                        // with the function row and written by one SaveChanges.
                        ent.tQQSQLFunctionCatTags.RemoveRange(functionCategoryTags);

                        var functionParameters = ent.tQQSQLFunctionParameters.Where(fa => fa.FunctionId == functionId);
                        ent.tQQSQLFunctionParameters.RemoveRange(functionParameters);
                        ent.tQQSQLFunctionSyntaxs.RemoveRange(ent.tQQSQLFunctionSyntaxs.Where(fs => fs.FunctionId == functionId));

                        // Delete the main function record
                        ent.tQQSQLFunctions.Remove(function);

                        // IsSuccess is true when SaveChanges reports at least one affected row.
                        var result = ent.SaveChanges();

                        return new DeleteFunctionResponseModel
                        {
                            IsSuccess = result > 0,
                            Message = result > 0 ? "Function deleted successfully" : "Failed to delete function",
                            CanDelete = true,
                            UsageCount = 0
                        };
                    }
                    catch (Exception ex)
                    {
                        return new DeleteFunctionResponseModel
                        {
                            IsSuccess = false,
                            Message = $"Error deleting function: {ex.Message}",
                            CanDelete = true,
                            UsageCount = 0
                        };
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public override ScanExistingFunctionsResponseModel ScanExistingFunctions(CommonEQQRequestModel model)
        {
            // The query lists every function in the public schema of the connected database, with
            // its full definition from pg_get_functiondef and its return type, sorted by name.
            // Functions returning trigger and aggregate functions are left out.
            using (var ent = _postgreSQLEQQDbContext.Create())
            {
                // Postgres query to get all user-defined functions in public schema
                // Using pg_proc and pg_namespace
                var sql = @"
                    SELECT 
                        n.nspname AS ""Schema"",
                        p.proname AS FunctionName,
                        current_database() AS Catalog,
                        pg_get_functiondef(p.oid) AS Definition,
                        pg_get_function_result(p.oid) AS ReturnType,
                        p.pronargs AS ParameterCount
                    FROM pg_proc p
                    INNER JOIN pg_namespace n ON p.pronamespace = n.oid
                    WHERE n.nspname = 'public'
                    AND p.prorettype <> 'pg_catalog.trigger'::regtype
                    AND NOT EXISTS (
                        SELECT 1 FROM pg_aggregate a WHERE a.aggfnoid = p.oid
                    )
                    ORDER BY p.proname";

                var discoveredFunctions = new List<ScannedFunctionModel>();

                // Names of functions already imported
                var alreadyImportedNames = ent.tQQSQLFunctions
                    .Select(f => f.FunctionName.ToLower())
                    .ToList();

                // Use ADO.NET directly for better control
                using (var conn = ent.Database.Connection)
                {
                    // The context's own connection is reused. It is opened here only if it was
                    // closed, and the finally block closes it again only in that case.
                    var wasOpen = conn.State == ConnectionState.Open;
                    if (!wasOpen) conn.Open();

                    try
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                     // Each row becomes a candidate that is selected and marked
                                     // global by default. Its parameter list starts empty and is
                                     // filled in the next step.
                                     var functionName = reader["FunctionName"].ToString();
                                     var definition = reader["Definition"].ToString();

                                     var newItem = new ScannedFunctionModel
                                     {
                                         FunctionName = functionName,
                                         Schema = reader["Schema"].ToString(),
                                         Catalog = reader["Catalog"].ToString(),
                                         ParameterCount = Convert.ToInt32(reader["ParameterCount"]),
                                         ReturnType = reader["ReturnType"].ToString(),
                                         Definition = definition,
                                         Parameters = new List<FunctionArgument>(), 
                                         IsSelected = true,
                                         IsGlobalScope = true
                                     };
                                     
                                     discoveredFunctions.Add(newItem);
                                }
                            }
                        }
                        
                        // Get parameters separately for each function
                        foreach (var func in discoveredFunctions)
                        {
                            // Parameters come from information_schema, for IN parameters only and
                            // in declared order, each with a readable type. character varying with
                            // length 50 becomes character varying(50), numeric with precision 10
                            // and scale 2 becomes numeric(10,2), and array types use udt_name
                            // followed by [].
                            var paramSql = @"
                                SELECT 
                                    p.parameter_name AS ParameterName,
                                    CASE 
                                        WHEN p.data_type = 'ARRAY' THEN p.udt_name || '[]'
                                        WHEN p.character_maximum_length IS NOT NULL THEN p.data_type || '(' || p.character_maximum_length || ')'
                                        WHEN p.numeric_precision IS NOT NULL AND p.numeric_scale IS NOT NULL THEN p.data_type || '(' || p.numeric_precision || ',' || p.numeric_scale || ')'
                                        WHEN p.numeric_precision IS NOT NULL THEN p.data_type || '(' || p.numeric_precision || ')'
                                        ELSE p.data_type
                                    END AS DataType
                                FROM information_schema.parameters p
                                INNER JOIN information_schema.routines r ON p.specific_name = r.specific_name
                                WHERE r.routine_name = :functionName
                                AND r.routine_schema = 'public'
                                AND p.parameter_mode = 'IN'
                                ORDER BY p.ordinal_position";

                        using (var cmdParam = conn.CreateCommand())
                        {
                            cmdParam.CommandText = paramSql;
                            // The function name is bound as a command parameter named functionName
                            // instead of being spliced into the SQL text.
                            var parameter = cmdParam.CreateParameter();
                            parameter.ParameterName = "functionName";
                            parameter.Value = func.FunctionName;
                            cmdParam.Parameters.Add(parameter);

                            // A failed parameter query leaves that function with the parameters
                            // read so far, and the scan carries on with the next function.
                            try
                            {
                                using (var readerParam = cmdParam.ExecuteReader())
                                {
                                    while (readerParam.Read())
                                    {
                                        var pName = readerParam["ParameterName"]?.ToString();
                                        var pType = readerParam["DataType"]?.ToString();
                                        // Parameters without a name or type are skipped, so a
                                        // function with unnamed arguments lists fewer parameters
                                        // than its ParameterCount.
                                        if (!string.IsNullOrWhiteSpace(pName) && !string.IsNullOrWhiteSpace(pType))
                                        {
                                            func.Parameters.Add(new FunctionArgument
                                            {
                                                ParameterName = pName,
                                                DataType = pType
                                            });
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Ignore parameter retrieval errors
                            }
                        }
                        }
                    }
                    finally
                    {
                        if (!wasOpen) conn.Close();
                    }
                }

                // Filter out functions already imported
                var newFunctions = discoveredFunctions
                    .Where(f => !alreadyImportedNames.Contains(f.FunctionName.ToLower()))
                    .ToList();

                // Filtering compares lowercased scanned names with lowercased stored names. With
                // 10 discovered functions, 3 of them already in the catalog, 7 are returned and
                // AlreadyImported is 3, while TotalDiscovered still counts all 10.
                var alreadyImported = discoveredFunctions.Count - newFunctions.Count;

                return new ScanExistingFunctionsResponseModel
                {
                    DiscoveredFunctions = newFunctions,
                    TotalDiscovered = discoveredFunctions.Count,
                    AlreadyImported = alreadyImported
                };
            }
        }

        public override BulkImportFunctionsResponseModel BulkImportExistingFunctions(BulkImportFunctionsRequest request, string userId)
        {
            // Counters start at zero and the lists start empty, so every return path hands back a
            // filled response.
            var response = new BulkImportFunctionsResponseModel
            {
                SuccessCount = 0,
                FailedCount = 0,
                FailedFunctions = new List<string>(),
                ErrorMessages = new List<string>()
            };

            // A null request or an empty list returns at once with one error message and zero
            // counts.
            if (request?.Functions == null || !request.Functions.Any())
            {
                response.ErrorMessages.Add("No functions provided for import");
                return response;
            }

            // The General category is looked up or created once per call, and every imported
            // function is tagged with it.
            var createCategoryRequest = new CreateFunctionCategoryRequest { FunctionCategory = "General" };
            var categoryResult = AddFunctionCategoryPostgreSQL(createCategoryRequest);
            int generalCategoryId = categoryResult.FunctionCategoryId;

            foreach (var funcItem in request.Functions)
            {
                try
                {
                    // Convert SQL content to bytes for Data property
                    var scriptData = string.IsNullOrWhiteSpace(funcItem.FunctionContent) 
                        ? null 
                        : System.Text.Encoding.UTF8.GetBytes(funcItem.FunctionContent);

                    // Convert FunctionArguments to FunctionParamImportedBindingModel
                    var params_model = funcItem.FunctionArguments?
                        .Select(arg => new FunctionParamImportedBindingModel
                        {
                            ParamName = arg.ParameterName,
                            ParameterType = arg.DataType,
                            IsRequired = arg.IsRequired
                        })
                        .ToList();

                    // Each item becomes an upload model: the script as UTF-8 bytes, a default
                    // description naming the function, and UsingDatabaseId 0 when none is given. A
                    // non-global item then needs an active database with that id.
                    var importModel = new ImportFunctionBindingModel
                    {
                        FunctionName = funcItem.FunctionName,
                        FunctionDescr = funcItem.FunctionDescr ?? $"Imported from database: {funcItem.FunctionName}",
                        IsGlobalFunction = funcItem.IsGlobalFunction,
                        UsingDatabaseId = funcItem.UsingDatabaseId ?? 0,
                        Data = scriptData,
                        FunctionParamInfos = params_model,
                        FunctionCategoryIds = new List<int> { generalCategoryId }
                    };

                    // Goes through the public CreateImportedFunction, so the role check and all
                    // create validation apply to each item. With executeScript false, a global
                    // function is only recorded, while a database-specific one is still created
                    // under its suffixed name.
                    var createdModel = CreateImportedFunction(importModel, userId, executeScript: false);
                    
                    // An item counts as created when it comes back with a positive FunctionId.
                    if (createdModel != null && createdModel.FunctionId > 0)
                    {
                        response.SuccessCount++;
                    }
                    else
                    {
                        response.FailedCount++;
                        response.FailedFunctions.Add(funcItem.FunctionName);
                        response.ErrorMessages.Add($"{funcItem.FunctionName}: Failed to create function");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception for one item is recorded as its name plus the message, and the
                    // loop moves on. Items saved earlier stay saved.
                    response.FailedCount++;
                    response.FailedFunctions.Add(funcItem.FunctionName);
                    response.ErrorMessages.Add($"{funcItem.FunctionName}: {ex.Message}");
                }
            }

            return response;
        }
        
        #endregion
    }
}
