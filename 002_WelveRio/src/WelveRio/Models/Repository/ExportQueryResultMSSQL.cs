/*
 * Builds downloadable exports of a query result as an xlsx workbook (flat or two-level), CSV, JSON
 * or PDF, each returned as a view model holding base64 content, a MIME type and a file name. The
 * two spreadsheet exports first open a context and read the general settings row, the saved query
 * record with its columns, and the user. They save any uploaded template into the configured
 * folder and record its name, then copy what they need into an export-info object. ReportHelper
 * turns the rows and that info into an EPPlus package after the context is closed. The text
 * formats encode the helper's string output as UTF-8.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using OfficeOpenXml;
using OpenHtmlToPdf;
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WelveRio.Models.Repository
{
    public class ExportQueryResultMSSQL : IExportQueryResultStrategy
    {
        /// <summary>
        /// Factory for SQL Server contexts; each spreadsheet export calls Create() and disposes the
        /// result before building the workbook.
        /// </summary>
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;

        public ExportQueryResultMSSQL(ISQLServerEQQDbContext sQLServerEQQDbContext)
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
        }

        /// <summary>
        /// Resolves fileName against folder and throws ArgumentException unless the result lies
        /// inside it. With folder C:\T, "a.xlsx" gives C:\T\a.xlsx, while "..\a.xlsx" resolves to
        /// C:\a.xlsx and is rejected. A rooted fileName is also rejected unless it points inside
        /// the folder.
        /// </summary>
        private static string CombineInsideFolder(string folder, string fileName)
        {
            string basePath = Path.GetFullPath(folder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator keeps a sibling such as C:\T2\a.xlsx from passing the prefix
            // test for C:\T. The comparison ignores case.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Template file name must refer to a file inside the template folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// Builds the two-level workbook. Database reads and the template upload happen inside the
        /// context, and the package is built only after the context is disposed.
        /// </summary>
        public ExportQueryResultViewModel ExportQueryResult2Level(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, string userId, CancellationToken cancellationToken)
        {

            string excelTemplateToUse = model.ExcelTemplateToUse;
            var currentUserEmail = userId;
            var excelInfo = new TwoLevelExportInfo();

            using (var context = _sQLServerEQQDbContext.Create())
            {
                var generalSettings = context.tQQControls.FirstOrDefault();
                var sqlExec = context.tQQSQLExecs.Include("tQQSQLCreatorColumns").Where(s => s.SQLExecId == model.Id).FirstOrDefault();
                var currentuser = context.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();
                // This user name becomes part of the download file name.
                currentUserEmail = currentuser.UserName; //its emailUser

                ////Se salva si se subio o no el excel
                if (model.ExcelTemplateToUseBase64 != null)
                {
                    if (generalSettings != null)
                    {
                        //Si no existe la carpeta donde guardara el excel
                        if (!Directory.Exists(generalSettings.SavedSQLObjectsFolderPath))
                        {
                            Directory.CreateDirectory(generalSettings.SavedSQLObjectsFolderPath);
                        }

                        //Se guarda el excel
                        string filepath = CombineInsideFolder(generalSettings.SavedSQLObjectsFolderPath, model.ExcelTemplateToUse);
                        using (FileStream fs = File.Create(filepath))
                        {
                            fs.Write(model.ExcelTemplateToUseBase64, 0, model.ExcelTemplateToUseBase64.Length);
                        }
                    }

                    sqlExec.ExcelTemplateToUse = model.ExcelTemplateToUse;
                    context.SaveChanges();
                }

                // From here on, the record's stored name decides the template and the download
                // extension, not the name sent in the model.
                excelTemplateToUse = sqlExec.ExcelTemplateToUse;
                excelInfo.SQLExecId = sqlExec.SQLExecId;
                excelInfo.CollectionId = sqlExec.CollectionId;
                // If no worksheet is configured, the command name is used as the sheet name.
                excelInfo.WorksheetToPopulate = sqlExec.WorksheetToPopulate ?? model.CommandName;
                if (!String.IsNullOrEmpty(sqlExec.ExcelTemplateToUse))
                {
                    excelInfo.ExcelTemplateToUse = Path.Combine(generalSettings.SavedSQLObjectsFolderPath, sqlExec.ExcelTemplateToUse);
                }
                // Stays false when no template is named or the named file no longer exists on
                // disk.
                if (!String.IsNullOrEmpty(excelInfo.ExcelTemplateToUse))
                {
                    excelInfo.ExcelTemplateToUseExist = File.Exists(excelInfo.ExcelTemplateToUse);
                }
                else
                {
                    excelInfo.ExcelTemplateToUseExist = false;
                }

                // A configured first data column is honoured only when the template file exists.
                // Otherwise, and when none is set, it is 2.
                excelInfo.FirstDataColumn = excelInfo.ExcelTemplateToUseExist ? (sqlExec.FirstDataColumn ?? 2) : 2;
                // Only columns marked for output are kept, sorted by length and then ordinally, so
                // A, B, Z, AA, AB follow spreadsheet order. A plain string sort would put AA
                // before B. A column's new name replaces its original name when one is set.
                excelInfo.ColumnList = sqlExec.tQQSQLCreatorColumns
                    .Where(s => s.DisplayOnOutput == true)
                    .OrderBy(p => p.ExcelColumn.Length)
                    .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal)
                    .Select(s => new TwoLevelExportColumnInfo()
                    {
                        CIROption = s.CIROption,
                        ExcelColumn = s.ExcelColumn,
                        OutputColumnName = string.IsNullOrEmpty(s.NewColumnName) ? s.ColumnName : s.NewColumnName
                    }).ToList();
            }


            // Passed unchanged to the helper. The CSV, JSON and PDF exports use the .NET-style
            // MM/dd/yyyy HH:mm:ss pattern instead.
            string dateTimeFormat = "mm/dd/yyyy hh:mm:ss";
            using (var package = ReportHelper.ConvertListDataToXLSX2Level(queryData.Data, excelInfo, cancellationToken, dateTimeFormat))
            {
                ExportQueryResultViewModel viewModel = new ExportQueryResultViewModel();
                // The workbook bytes are taken before the package is disposed.
                viewModel.FileData = Convert.ToBase64String(package.GetAsByteArray());
                package.Dispose();

                // With no template, the download gets the .xlsx extension.
                if (string.IsNullOrEmpty(excelTemplateToUse))
                {
                    excelTemplateToUse = model.CommandName + ".xlsx";
                }

                // Produces "{SQLName} {MM-dd-yy-HHmm}-{user name}{extension}", where the extension
                // comes from the template name. For example, template Report.xlsm gives a name
                // ending in ".xlsm".
                viewModel.FileName = $"{model.SQLName} {DateTime.Now.ToString("MM-dd-yy-HHmm")}-{currentUserEmail}{new FileInfo(excelTemplateToUse).Extension}";
                // Only a macro-enabled extension gets the macro-enabled MIME type. Every other
                // name is labelled as a plain xlsx workbook.
                if (viewModel.FileName.EndsWith(".xlsm"))
                {
                    viewModel.FileType = "application/vnd.ms-excel.sheet.macroEnabled.12";
                }
                else
                {
                    viewModel.FileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;charset=utf-8";
                }
                return viewModel;
            }
        }
        /// <summary>
        /// Converts the rows to CSV text and returns it as base64 of its UTF-8 bytes, named after
        /// the command.
        /// </summary>
        public ExportQueryResultViewModel ExportQueryResultCSV(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData)
        {
            string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
            string data = ReportHelper.ConvertListDataToCSV(queryData.Data, dateTimeFormat);

            // A null or empty conversion result is reported as an empty query result instead of
            // producing an empty file.
            if (String.IsNullOrEmpty(data))
            {
                throw new Exception("Query result is empty!");
            }

            ExportQueryResultViewModel viewModel = new ExportQueryResultViewModel();
            viewModel.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            viewModel.FileType = "text/csv";
            viewModel.FileName = model.CommandName + ".csv";
            return viewModel;
        }

        /// <summary>
        /// Same as the CSV export, but the helper also receives the total item count and the
        /// cancellation token.
        /// </summary>
        public ExportQueryResultViewModel ExportQueryResultJSON(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, CancellationToken cancellation)
        {
            string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
            string data = ReportHelper.ConvertListDataToJSON(queryData.Data, queryData.TotalItems, cancellation, dateTimeFormat);

            if (String.IsNullOrEmpty(data))
            {
                throw new Exception("Query result is empty!");
            }

            ExportQueryResultViewModel viewModel = new ExportQueryResultViewModel();
            viewModel.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            viewModel.FileType = "application/json";
            viewModel.FileName = model.CommandName + ".json";
            return viewModel;
        }

        /// <summary>
        /// Unlike CSV and JSON, the PDF bytes are returned without an emptiness check. The query's
        /// SQLName is passed to the helper with the rows.
        /// </summary>
        public ExportQueryResultViewModel ExportQueryResultPrint(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, CancellationToken cancellation)
        {
            string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
            byte[] data = ReportHelper.ConvertListDataToPdf(queryData.Data, model.SQLName, cancellation, dateTimeFormat);

            ExportQueryResultViewModel viewModel = new ExportQueryResultViewModel();
            viewModel.FileData = Convert.ToBase64String(data);
            viewModel.FileType = "application/pdf";
            viewModel.FileName = model.CommandName + ".pdf";
            return viewModel;
        }

        /// <summary>
        /// Builds the flat workbook along the same steps as the two-level export. In addition, the
        /// row limit per sheet is passed to the helper.
        /// </summary>
        public Task<ExportQueryResultViewModel> ExportQueryResultXLSX(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, string userId, CancellationToken cancellationToken)
        {
            // Defaults to the constant and is overridden by the settings row when it sets a limit.
            int maxRowExcelPerSheet = Constants.MaxRowExcelPerSheet;
            string excelTemplateToUse = model.ExcelTemplateToUse;
            var currentUserEmail = userId;
            var excelInfo = new ExcelExportInfo();

            using (var context = _sQLServerEQQDbContext.Create())
            {
                var generalSettings = context.tQQControls.FirstOrDefault();
                if (generalSettings.LimitRowExcelPerSheet != null)
                {
                    maxRowExcelPerSheet = generalSettings.LimitRowExcelPerSheet.Value;
                }
                var sqlExec = context.tQQSQLExecs.Include("tQQSQLCreatorColumns").Where(s => s.SQLExecId == model.Id).FirstOrDefault();
                var currentuser = context.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();
                currentUserEmail = currentuser.UserName; //its emailUser

                ////Se salva si se subio o no el excel
                if (model.ExcelTemplateToUseBase64 != null)
                {
                    if (generalSettings != null)
                    {
                        //Si no existe la carpeta donde guardara el excel
                        if (!Directory.Exists(generalSettings.SavedSQLObjectsFolderPath))
                        {
                            Directory.CreateDirectory(generalSettings.SavedSQLObjectsFolderPath);
                        }

                        //Se guarda el excel
                        string filepath = CombineInsideFolder(generalSettings.SavedSQLObjectsFolderPath, model.ExcelTemplateToUse);
                        using (FileStream fs = File.Create(filepath))
                        {
                            fs.Write(model.ExcelTemplateToUseBase64, 0, model.ExcelTemplateToUseBase64.Length);
                        }
                    }

                    // Stored so later exports without an upload reuse the template.
                    sqlExec.ExcelTemplateToUse = model.ExcelTemplateToUse;
                    context.SaveChanges();
                }

                excelTemplateToUse = sqlExec.ExcelTemplateToUse;
                excelInfo.SQLExecId = sqlExec.SQLExecId;
                excelInfo.WorksheetToPopulate = sqlExec.WorksheetToPopulate ?? model.CommandName;
                if (!String.IsNullOrEmpty(sqlExec.ExcelTemplateToUse))
                {
                    excelInfo.ExcelTemplateToUse = Path.Combine(generalSettings.SavedSQLObjectsFolderPath, sqlExec.ExcelTemplateToUse);
                }
                if (!String.IsNullOrEmpty(excelInfo.ExcelTemplateToUse))
                {
                    excelInfo.ExcelTemplateToUseExist = File.Exists(excelInfo.ExcelTemplateToUse);
                }
                else
                {
                    excelInfo.ExcelTemplateToUseExist = false;
                }

                // Same rule as the two-level export: the configured column is used only with an
                // existing template, and 2 is used otherwise.
                excelInfo.FirstDataColumn = excelInfo.ExcelTemplateToUseExist ? (sqlExec.FirstDataColumn ?? 2) : 2;
                // Uses the same spreadsheet-order sort (A..Z before AA) and renaming as the
                // two-level export.
                excelInfo.ColumnList = sqlExec.tQQSQLCreatorColumns
                    .Where(s => s.DisplayOnOutput == true)
                    .OrderBy(p => p.ExcelColumn.Length)
                    .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal)
                    .Select(s => new TwoLevelExportColumnInfo()
                    {
                        CIROption = s.CIROption,
                        ExcelColumn = s.ExcelColumn,
                        OutputColumnName = string.IsNullOrEmpty(s.NewColumnName) ? s.ColumnName : s.NewColumnName
                    }).ToList();
            }


            string dateTimeFormat = "mm/dd/yyyy hh:mm:ss";
            // The per-sheet row limit goes to the helper along with the rows and the export info.
            using (var package = ReportHelper.ConvertListDataToXLSXEPPlus(queryData.Data, excelInfo, maxRowExcelPerSheet, cancellationToken, dateTimeFormat))
            {
                ExportQueryResultViewModel viewModel = new ExportQueryResultViewModel();
                viewModel.FileData = Convert.ToBase64String(package.GetAsByteArray());
                package.Dispose();

                if (string.IsNullOrEmpty(excelTemplateToUse))
                {
                    excelTemplateToUse = model.CommandName + ".xlsx";
                }

                // Uses the same naming pattern as the two-level export, with the extension taken
                // from the stored template name or ".xlsx".
                viewModel.FileName = $"{model.SQLName} {DateTime.Now.ToString("MM-dd-yy-HHmm")}-{currentUserEmail}{new FileInfo(excelTemplateToUse).Extension}";
                if (viewModel.FileName.EndsWith(".xlsm"))
                {
                    viewModel.FileType = "application/vnd.ms-excel.sheet.macroEnabled.12";
                }
                else
                {
                    viewModel.FileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;charset=utf-8";
                }
                // All the work above runs synchronously, and the finished view model is wrapped in
                // a completed Task.
                return Task.FromResult(viewModel);
            }
        }
    }
}
