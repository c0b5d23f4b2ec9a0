/*
 * Turns report data into downloadable files. RDLC report definitions embedded in the application
 * assembly are rendered to PDF files on a background task. Lists of row dictionaries are written
 * out as Excel workbooks (ClosedXML or EPPlus), CSV text, JSON text, printable HTML, or PDF
 * produced from that HTML. Most exporters take their column set from the keys of the first row and
 * look up each row's values by those keys, writing an empty string where a key is missing or its
 * value is null. The Excel and HTML exporters that take a cancellation token check it for every
 * cell, while the JSON exporter checks it once; the column-letter helpers convert between
 * one-based column numbers and letter addresses.
 */
using ClosedXML.Excel;
using WelveRio.Models.DataControllerModels;
using WelveRio.Properties;
using Microsoft.Reporting.WebForms;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OpenHtmlToPdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Optimization;

namespace WelveRio.Helpers
{
    /// <summary>
    /// Holds no state apart from the cached report assembly, and every member is static.
    /// </summary>
    public class ReportHelper
    {
        /// <summary>
        /// Holds the assembly loaded by LoadReportAssembly; it is null until the first PDF render
        /// and is then reused by every later call.
        /// </summary>
        private static Assembly _reportAssembly;
        /// <summary>
        /// Guards the check-and-assign on _reportAssembly so that concurrent renders on thread-pool
        /// tasks load the assembly only once.
        /// </summary>
        private static readonly object _reportAssemblyLock = new object();

        /// <summary>
        /// Reads bin\WelveRio.dll into memory and loads it from those bytes on the first call only;
        /// later calls return the cached instance and ignore binDir. Report definitions are read as
        /// manifest resources from this loaded assembly.
        /// </summary>
        private static Assembly LoadReportAssembly(string binDir)
        {
            lock (_reportAssemblyLock)
            {
                if (_reportAssembly == null)
                {
                    _reportAssembly = Assembly.Load(File.ReadAllBytes(binDir + "\\WelveRio.dll"));
                }
                return _reportAssembly;
            }
        }

        /// <summary>
        /// Renders the embedded report named reportName to a PDF at filePath on a thread-pool task.
        /// Each key of dataSources must be a dataset name from the report definition, and its list
        /// supplies that dataset's rows. Exceptions from loading or rendering surface through the
        /// returned task, not through this method's own catch, which only wraps the Task.Run call.
        /// </summary>
        public static Task GeneratePDF(Dictionary<string, IList> dataSources, string filePath, string reportName)
        {
            try
            {
                return Task.Run(() =>
                {
                    // The base directory is the application root, so the assembly is looked up in
                    // its bin folder.
                    var binDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
                    Assembly _assembly = LoadReportAssembly(binDir);
                    // reportName is a manifest resource name in the loaded assembly;
                    // GetManifestResourceStream returns null when no resource has that name.
                    using (Stream reportStream = _assembly.GetManifestResourceStream(reportName))
                    {
                        try
                        {
                            var viewer = new ReportViewer();
                            // Lets image items in the definition load images from external
                            // sources.
                            viewer.LocalReport.EnableExternalImages = true;
                            viewer.LocalReport.LoadReportDefinition(reportStream);

                            foreach (KeyValuePair<string, IList> item in dataSources)
                            {
                                viewer.LocalReport.DataSources.Add(new ReportDataSource(item.Key, item.Value));
                            }

                            viewer.LocalReport.Refresh();

                            Warning[] warnings;
                            string[] streamids;
                            string mimeType, encoding, extension;
                            // Null device info makes the renderer use its defaults; the out values
                            // (MIME type, encoding, extension, stream ids, warnings) are not used
                            // afterwards.
                            var bytes = viewer.LocalReport.Render("PDF", null, out mimeType, out encoding, out extension, out streamids, out warnings);

                            // FileMode.Create truncates and overwrites any file already at
                            // filePath.
                            using (FileStream fs = new FileStream(filePath, FileMode.Create))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same flow as GeneratePDF, with report parameters applied after the data
        /// sources and before Refresh and rendering.
        /// </summary>
        public static Task GeneratePDFWithParameter(Dictionary<string, IList> dataSources, string filePath, string reportName, ReportParameterCollection reportParam)
        {
            try
            {
                return Task.Run(() =>
                {
                    var binDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
                    Assembly _assembly = LoadReportAssembly(binDir);
                    using (Stream reportStream = _assembly.GetManifestResourceStream(reportName))
                    {
                        try
                        {
                            var viewer = new ReportViewer();
                            viewer.LocalReport.EnableExternalImages = true;
                            viewer.LocalReport.LoadReportDefinition(reportStream);

                            foreach (KeyValuePair<string, IList> item in dataSources)
                            {
                                viewer.LocalReport.DataSources.Add(new ReportDataSource(item.Key, item.Value));
                            }

                            // Parameters are set only when the collection has entries; reportParam
                            // itself must not be null, because Count is read unconditionally.
                            if (reportParam.Count > 0)
                            {
                                viewer.LocalReport.SetParameters(reportParam);
                            }

                            viewer.LocalReport.Refresh();

                            Warning[] warnings;
                            string[] streamids;
                            string mimeType, encoding, extension;
                            var bytes = viewer.LocalReport.Render("PDF", null, out mimeType, out encoding, out extension, out streamids, out warnings);

                            using (FileStream fs = new FileStream(filePath, FileMode.Create))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds an in-memory ClosedXML workbook with one sheet: a styled header row from the keys
        /// of data[0], then one row per dictionary. data must contain at least one row, since
        /// data[0] is read first. Keys that appear only in later rows are not exported, and
        /// first-row keys that a later row lacks become empty cells.
        /// </summary>
        public static XLWorkbook ConvertListDataToXLSX(List<Dictionary<string, object>> data, string sheetName, string dateTimeFormat = null)
        {
            XLWorkbook wb = new XLWorkbook();
            List<string> dataHeader = new List<string>();
            foreach (KeyValuePair<string, object> item in data[0])
            {
                dataHeader.Add(item.Key);
            }

            // Excel limits sheet names to 31 characters, so longer names are cut; a 40-character
            // name keeps its first 31.
            if (sheetName.Length > 31)
            {
                sheetName = sheetName.Substring(0, 31);
            }

            IXLWorksheet ws = wb.Worksheets.Add(sheetName);
            // Keeps the header row visible while scrolling.
            ws.SheetView.FreezeRows(1);
            // Header row
            // Format style
            IXLStyle headerRowStyle = wb.Style;
            headerRowStyle.Font.Bold = true;
            headerRowStyle.Font.FontColor = XLColor.White;
            headerRowStyle.Border.LeftBorderColor = XLColor.White;
            headerRowStyle.Border.RightBorderColor = XLColor.White;
            headerRowStyle.Border.OutsideBorder = XLBorderStyleValues.Thin;
            headerRowStyle.Border.InsideBorder = XLBorderStyleValues.Thin;
            headerRowStyle.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            headerRowStyle.Fill.BackgroundColor = XLColor.FromHtml("#2dabc1");
            // Header text goes in row 1, columns 1 to n, in the key order of the first row.
            for (int i = 0; i < dataHeader.Count; i++)
            {
                ws.Cell(1, i + 1).Value = dataHeader[i];
                ws.Cell(1, i + 1).Style = headerRowStyle;
            }

            // Record i lands in sheet row i + 2 because row 1 holds the headers; column j + 1
            // matches header j.
            for (int i = 0; i < data.Count; i++)
            {
                for (int j = 0; j < dataHeader.Count; j++)
                {
                    var success = data[i].TryGetValue(dataHeader[j], out object value);
                    if (!success || value == null)
                    {
                        value = string.Empty;
                    }
                    // The date format is applied only to DateTime values and only when a format
                    // was passed; otherwise dates keep ClosedXML's default cell format.
                    if (!string.IsNullOrEmpty(dateTimeFormat))
                    {
                        if (value.GetType() == typeof(DateTime))
                        {
                            ws.Cell(i + 2, j + 1).Style.DateFormat.Format = dateTimeFormat;
                        }
                    }

                    ws.Cell(i + 2, j + 1).Value = value;
                }
            }

            // Widths are fitted once, after all cells are filled, so every value is measured.
            ws.Columns().AdjustToContents();

            return wb;
        }

        /// <summary>
        /// Produces comma-separated text: a header line from the keys of data[0], then one line per
        /// dictionary. It returns null, not an empty string, when data is empty. Lines end with
        /// Environment.NewLine and the last record has no trailing newline; for example, two rows
        /// over keys a and b give a,b then 1,2 then 3,4 on three lines.
        /// </summary>
        public static string ConvertListDataToCSV(List<Dictionary<string, object>> data, string dateTimeFormat = null)
        {
            string seperator = ",";
            StringBuilder csvBuilder = new StringBuilder();
            if (data.Count == 0)
            {
                return null;
            }

            List<string> columnNameHeaders = new List<string>();
            foreach (KeyValuePair<string, object> item in data[0])
            {
                columnNameHeaders.Add(item.Key);
            }

            // Build header columns
            for (int i = 0; i < columnNameHeaders.Count; i++)
            {
                // Headers go through the same escaping as values, and a newline ends the header
                // line after its last column.
                csvBuilder.Append(AddEscapeSequenceInCsvField(columnNameHeaders[i]));
                if (i < columnNameHeaders.Count - 1)
                {
                    csvBuilder.Append(seperator);
                }
                else
                {
                    csvBuilder.AppendLine();
                }
            }

            //Builder content of record
            for (int i = 0; i < data.Count; i++)
            {
                for (int j = 0; j < columnNameHeaders.Count; j++)
                {
                    // Missing and null values become empty fields, so every line keeps the
                    // header's column count.
                    if (!data[i].TryGetValue(columnNameHeaders[j], out object value) || value == null)
                    {
                        value = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(dateTimeFormat))
                    {
                        if (value.GetType() == typeof(DateTime))
                        {
                            // DateTime values are formatted with dateTimeFormat; all other values
                            // use ToString, which follows the current culture for numbers and
                            // dates.
                            value = ((DateTime)value).ToString(dateTimeFormat);
                        }
                    }
                    csvBuilder.Append(AddEscapeSequenceInCsvField(value.ToString()));
                    if (j < columnNameHeaders.Count - 1)
                    {
                        csvBuilder.Append(seperator);
                    }
                    else
                    {
                        // A line break is added only between records, never after the last one.
                        if (i < data.Count - 1)
                        {
                            csvBuilder.AppendLine();
                        }
                    }
                }
            }
            return csvBuilder.ToString();
        }

        /// <summary>
        /// Fits one value onto a single CSV line: CR, CRLF and LF each become a space, embedded
        /// quotes are doubled, and the field is wrapped in quotes only when it contains a comma.
        /// For example, He said "hi", ok becomes "He said ""hi"", ok", while ab"c becomes ab""c
        /// with no outer quotes.
        /// </summary>
        private static string AddEscapeSequenceInCsvField(string data)
        {
            data = Regex.Replace(data, @"\r\n?|\n", " ");
            if (data.Contains("\""))
            {
                data = data.Replace("\"", "\"\"");
            }

            if (data.Contains(","))
            {
                data = string.Format("\"{0}\"", data);
            }

            return data;
        }

        /// <summary>
        /// Extends the ClosedXML export by spreading rows over several sheets of at most
        /// limitRowExcelPerSheet records each and stopping on cancellation. Each sheet repeats the
        /// styled header row and freezes it. The workbook is created with event tracking disabled.
        /// </summary>
        public static XLWorkbook ConvertListDataToXLSX(List<Dictionary<string, object>> data, string sheetName, int limitRowExcelPerSheet, CancellationToken cancellationToken, string dateTimeFormat = null)
        {
            XLWorkbook wb = new XLWorkbook(XLEventTracking.Disabled);
            List<string> dataHeader = new List<string>();
            foreach (KeyValuePair<string, object> item in data[0])
            {
                dataHeader.Add(item.Key);
            }

            if (sheetName.Length > 31)
            {
                sheetName = sheetName.Substring(0, 31);
            }

            // Header row
            // Format style
            IXLStyle headerRowStyle = XLWorkbook.DefaultStyle;
            headerRowStyle.Font.Bold = true;
            headerRowStyle.Font.FontColor = XLColor.White;
            headerRowStyle.Border.LeftBorderColor = XLColor.White;
            headerRowStyle.Border.RightBorderColor = XLColor.White;
            headerRowStyle.Border.OutsideBorder = XLBorderStyleValues.Thin;
            headerRowStyle.Border.InsideBorder = XLBorderStyleValues.Thin;
            headerRowStyle.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            headerRowStyle.Fill.BackgroundColor = XLColor.FromHtml("#2dabc1");


            List<List<Dictionary<string, object>>> tempData = new List<List<Dictionary<string, object>>>();

            // A limit of 0 means no split. Otherwise rows are grouped by index / limit: with a
            // limit of 1000 and 2500 rows, indexes 0-999, 1000-1999 and 2000-2499 form three
            // sheets. Exactly limit rows take the grouping branch but still yield one group.
            if (limitRowExcelPerSheet == 0 || data.Count < limitRowExcelPerSheet)
            {
                tempData.Add(data);
            }
            else
            {
                tempData = data.Select((v, i) => new { v, Index = i })
                     .GroupBy(e => e.Index / limitRowExcelPerSheet)
                     .Select(group => group.Select(e => e.v).ToList()).ToList();
            }

            for (int m = 0; m < tempData.Count; m++)
            {
                var worksheetName = sheetName;
                // With more than one sheet, the last characters of the name are replaced by _1, _2
                // and so on, so the name keeps its length and stays within 31 characters: Orders
                // with suffix _2 becomes Orde_2. The name must be at least as long as the suffix
                // for Substring to succeed.
                if (tempData.Count > 1)
                {
                    var suffix = $"_{m + 1}";
                    worksheetName = sheetName.Substring(0, sheetName.Length - suffix.Length) + suffix;
                }
                // Position m + 1 keeps the sheets in split order.
                IXLWorksheet ws = wb.Worksheets.Add(worksheetName, m + 1);
                ws.SheetView.FreezeRows(1);
                for (int i = 0; i < dataHeader.Count; i++)
                {
                    ws.Cell(1, i + 1).Value = dataHeader[i];
                    ws.Cell(1, i + 1).Style = headerRowStyle;
                }

                for (int i = 0; i < tempData[m].Count; i++)
                {
                    for (int j = 0; j < dataHeader.Count; j++)
                    {
                        // Checked before every cell. On cancellation the sheets and the workbook
                        // are disposed, a collection is forced, and a plain Exception with the
                        // message Request Canceled is thrown, so callers catching
                        // OperationCanceledException will not see it.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            foreach (var item in wb.Worksheets)
                            {
                                (item as IDisposable)?.Dispose();
                            }
                            wb.Dispose();
                            GC.Collect();
                            throw new Exception("Request Canceled");
                        }
                        // tempData[m][i] is the i-th record within sheet m, so row numbering
                        // restarts at 2 on each sheet.
                        var success = tempData[m][i].TryGetValue(dataHeader[j], out object value);
                        if (!success || value == null)
                        {
                            value = string.Empty;
                        }
                        if (!string.IsNullOrEmpty(dateTimeFormat))
                        {
                            if (value.GetType() == typeof(DateTime))
                            {
                                ws.Cell(i + 2, j + 1).Style.DateFormat.Format = dateTimeFormat;
                            }
                        }

                        ws.Cell(i + 2, j + 1).Value = value;
                    }
                }

                ws.Columns().AdjustToContents();
            }
            return wb;
        }

        /// <summary>
        /// Finds groups of numbered columns that share a letter stem, such as Phone1, Phone2 and
        /// Phone3. A group is started only by a column whose trailing digit run is exactly 1
        /// (Phone1 qualifies, Phone11 and Phone01 do not), and its stem is every letter of that
        /// name, with digits and other characters removed. Each returned dictionary maps output
        /// names to columns and is kept only when it has at least two members.
        /// </summary>
        internal static List<Dictionary<string, TwoLevelExportColumnInfo>> FindGroupColumns(List<TwoLevelExportColumnInfo> columnList)
        {
            List<Dictionary<string, TwoLevelExportColumnInfo>> results = new List<Dictionary<string, TwoLevelExportColumnInfo>>();
            foreach (var item in columnList)
            {
                var isMatch = Regex.Match(item.OutputColumnName, @"(\d+)$");
                if (isMatch.Success && isMatch.Groups[0].Value == "1")
                {
                    var itemFounds = new Dictionary<string, TwoLevelExportColumnInfo>();
                    var name = new string(item.OutputColumnName.Where(s => char.IsLetter(s)).ToArray());
                    // The pattern is anchored only at the end, so any name containing the stem
                    // followed by trailing digits joins the group. Members are ordered by name as
                    // strings, so Phone10 sorts before Phone2; this order decides each member's
                    // row offset in the two-level export.
                    var duplicateColumns = columnList.Where(s => Regex.IsMatch(s.OutputColumnName, $@"{name}(\d+)$"))
                        .OrderBy(s => s.OutputColumnName);

                    foreach (var groupItem in duplicateColumns)
                    {
                        // Dictionary.Add throws if two matching columns have the same output name.
                        itemFounds.Add(groupItem.OutputColumnName, groupItem);
                    }

                    if (itemFounds.Count > 1)
                    {
                        results.Add(itemFounds);
                    }
                }
            }
            return results;
        }

        internal static ExcelPackage ConvertListDataToXLSX2Level(List<Dictionary<string, object>> data,
                TwoLevelExportInfo exportInfo, CancellationToken cancellationToken, string dateTimeFormat = null)
        {
            ExcelPackage wb;
            bool groupColumnToFirstData = Settings.Default.Enabled2LevelExportGroup;
            ExcelWorksheet ws;
            try
            {
                // Every group member after the first in name order is recorded, so its header can
                // be left out when grouping is enabled.
                var columnGroupDups = FindGroupColumns(exportInfo.ColumnList);
                List<string> columnNotCheckDuplicates = new List<string>();
                foreach (var item in columnGroupDups)
                {
                    for (int i = 1; i < item.Keys.Count; i++)
                    {
                        columnNotCheckDuplicates.Add(item.ElementAt(i).Value.OutputColumnName);
                    }
                }

                // With an existing template, the sheet is chosen by case-insensitive name, falling
                // back to the first sheet; no header row is written, so the template supplies its
                // own.
                if (exportInfo.ExcelTemplateToUseExist)
                {
                    wb = new ExcelPackage(new FileInfo(exportInfo.ExcelTemplateToUse));
                    ws = wb.Workbook.Worksheets.Where(s => s.Name.ToLower() == exportInfo.WorksheetToPopulate.ToLower())
                        .FirstOrDefault();
                    if (ws == null)
                    {
                        ws = wb.Workbook.Worksheets.FirstOrDefault();
                    }
                }
                else
                {
                    wb = new ExcelPackage();
                    if (exportInfo.WorksheetToPopulate.Length > 31)
                    {
                        exportInfo.WorksheetToPopulate = exportInfo.WorksheetToPopulate.Substring(0, 31);
                    }
                    ws = wb.Workbook.Worksheets.Add(exportInfo.WorksheetToPopulate);
                    // FreezePanes(2, 1) freezes row 1 only.
                    ws.View.FreezePanes(2, 1);
                    for (int i = 0; i < exportInfo.ColumnList.Count; i++)
                    {
                        // Headers stay at column i + 1 even when a member is skipped, so a skipped
                        // group member leaves an empty header cell instead of shifting later
                        // headers.
                        if (groupColumnToFirstData && columnNotCheckDuplicates.Contains(exportInfo.ColumnList[i].OutputColumnName))
                        {
                            continue;
                        }
                        ws.Cells[1, i + 1].Value = exportInfo.ColumnList[i].OutputColumnName;
                        ws.Cells[1, i + 1].Style.Font.Bold = true;
                        ws.Cells[1, i + 1].Style.Font.Color.SetColor(Color.White);
                        ws.Cells[1, i + 1].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                        ws.Cells[1, i + 1].Style.Border.Left.Color.SetColor(Color.White);
                        ws.Cells[1, i + 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                        ws.Cells[1, i + 1].Style.Border.Right.Color.SetColor(Color.White);
                        ws.Cells[1, i + 1].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                        ws.Cells[1, i + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                        ws.Cells[1, i + 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        ws.Cells[1, i + 1].Style.Fill.BackgroundColor.SetColor(System.Drawing.ColorTranslator.FromHtml("#2dabc1"));

                    }
                }

                // FirstDataColumn is used as the first sheet row for data; when it is missing or
                // negative it becomes 2, just below the header.
                if (!exportInfo.FirstDataColumn.HasValue || exportInfo.FirstDataColumn.Value < 0)
                {
                    exportInfo.FirstDataColumn = 2;
                }
                if (string.IsNullOrEmpty(exportInfo.WorksheetToPopulate))
                {
                    throw new Exception("Worksheet To Populate value is invalid!");
                }

                // Loop state: keep_ctasid is the current collection id, isChange marks its first
                // row, diffCollection counts its rows so far, maxCollection is the most rows any
                // stacked group needs, and newIndex is the sheet row where the collection began.
                int startIndex = exportInfo.FirstDataColumn.Value;
                string keep_ctasid = string.Empty;
                bool isChange = false;
                int diffCollection = 0, maxCollection = 0;
                var newIndex = startIndex;
                for (int i = 0; i < data.Count; i++)
                {
                    var item = data[i];
                    // Every row must contain the CollectionId key, and its value is compared as a
                    // string. Because keep_ctasid starts empty, the first row starts a collection
                    // unless its id string is empty.
                    var ctasid = item[exportInfo.CollectionId].ToString();
                    if (ctasid != keep_ctasid)
                    {
                        keep_ctasid = ctasid;
                        isChange = true;
                        diffCollection = 1;
                        maxCollection = 1;
                        newIndex = startIndex;
                    }
                    else
                    {
                        isChange = false;
                        diffCollection += 1;
                    }

                    foreach (var columnInfo in exportInfo.ColumnList)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // R columns are skipped before any other check.
                        if (columnInfo.CIROption == Constants.CIROption.R.ToString())
                        {
                            continue;
                        }

                        // Group membership is decided by ExcelColumn, not by output name.
                        bool checkColumnAssignment = false;
                        foreach (var keyValuePairs in columnGroupDups)
                        {
                            checkColumnAssignment = false;
                            foreach (var keyValuePair in keyValuePairs)
                            {
                                checkColumnAssignment = keyValuePair.Value.ExcelColumn == columnInfo.ExcelColumn;
                                if (checkColumnAssignment)
                                {
                                    break;
                                }
                            }
                            if (checkColumnAssignment)
                            {
                                break;
                            }
                        }
                        // With grouping on, group columns are written only from the first row of a
                        // collection; later rows of the same collection skip them.
                        if (groupColumnToFirstData && checkColumnAssignment && !isChange)
                        {
                            continue;
                        }

                        // Cells are addressed as letter plus row; column D on row 5 is D5.
                        if (isChange || columnInfo.CIROption == Constants.CIROption.I.ToString())
                        {
                            var activeRange = ws.Cells[$"{columnInfo.ExcelColumn}{startIndex}"];
                            var success = item.TryGetValue(columnInfo.OutputColumnName, out object value);
                            if (!success || value == null)
                            {
                                value = string.Empty;
                            }

                            // On a collection's first row, an empty group value is skipped, and a
                            // filled one is moved to the first member's column, offset down by the
                            // member's position. With Phone1 in D, Phone2 in E, Phone3 in F and
                            // the collection starting at row 5, Phone3 is written to D7 and
                            // maxCollection becomes 3.
                            if (groupColumnToFirstData && checkColumnAssignment && isChange)
                            {
                                if (string.IsNullOrEmpty(Convert.ToString(value)))
                                {
                                    continue;
                                }

                                var groupColumns = columnGroupDups
                                    .Where(s => s.ContainsKey(columnInfo.OutputColumnName))
                                    .FirstOrDefault();
                                // When the column matched a group by ExcelColumn but its name is
                                // in no group, the value stays in its own cell.
                                if (groupColumns != null)
                                {
                                    var firstGroupItem = groupColumns.FirstOrDefault().Value;
                                    var orderOf = groupColumns.Keys.ToList().IndexOf(columnInfo.OutputColumnName);
                                    maxCollection = Math.Max(orderOf + 1, maxCollection);
                                    activeRange = ws.Cells[$"{firstGroupItem.ExcelColumn}{startIndex + orderOf}"];
                                }
                            }

                            // Only DateTime values get the number format, and only when a format
                            // was passed.
                            if (!string.IsNullOrEmpty(dateTimeFormat))
                            {
                                if (value.GetType() == typeof(DateTime))
                                {
                                    activeRange.Style.Numberformat.Format = dateTimeFormat;
                                }
                            }
                            activeRange.Value = value;
                        }
                    }

                    // With grouping on, when the next row starts a new collection, the next block
                    // begins below whichever is taller: the rows this collection used or its
                    // stacked group values. A collection starting at row 5 with two rows and three
                    // stacked phones gives max(7, 5 + max(3, 2)) = 8. Otherwise, including on the
                    // last row, the row advances by one.
                    if (i + 1 < data.Count && data[i + 1][exportInfo.CollectionId].ToString() != keep_ctasid && groupColumnToFirstData)
                    {
                        var minusIndex = Math.Max(maxCollection, diffCollection);
                        startIndex = Math.Max(startIndex + 1, newIndex + minusIndex);
                    } 
                    else
                    {
                        startIndex += 1;
                    }

                }
                // When a template name was given but the file did not exist, the new sheet's
                // columns are fitted, and a .xlsm name also gets a VBA project created.
                if (!string.IsNullOrEmpty(exportInfo.ExcelTemplateToUse) && !exportInfo.ExcelTemplateToUseExist)
                {
                    ws.Cells[ws.Dimension.Address].AutoFitColumns();
                    if (exportInfo.ExcelTemplateToUse.EndsWith(".xlsm"))
                    {
                        wb.Workbook.CreateVBAProject();
                    }
                }
                // Clears the selected flag on the sheet at ActiveTab + 1 and selects the populated
                // sheet, so that sheet is the selected tab when the file opens.
                var activeTab = wb.Workbook.View.ActiveTab;
                wb.Workbook.Worksheets[activeTab + 1].View.TabSelected = false;
                ws.View.TabSelected = true;
                return wb;
            }
            catch (Exception ex)
            {
                // Only the message is kept, so callers get a plain Exception without the original
                // type or stack; cancellation also arrives this way rather than as
                // OperationCanceledException.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes rows under the columns listed in exportInfo.ColumnList, or under the keys of
        /// data[0] when that list is empty, into a new EPPlus package or an existing template. Data
        /// starts at row FirstDataColumn (default 2) on each sheet, and rows are split across
        /// numbered sheets when they exceed the per-sheet limit. Headers and frozen panes are added
        /// only when no existing template is used.
        /// </summary>
        public static ExcelPackage ConvertListDataToXLSXEPPlus(List<Dictionary<string, object>> data, ExcelExportInfo exportInfo, int limitRowExcelPerSheet, CancellationToken cancellationToken, string dateTimeFormat = null)
        {
            ExcelPackage wb;
            List<string> dataHeader = exportInfo.ColumnList.Select(s => s.OutputColumnName).ToList();
            if (dataHeader.Count == 0)
            {
                foreach (KeyValuePair<string, object> item in data[0])
                {
                    dataHeader.Add(item.Key);
                }
            }

            if (exportInfo.WorksheetToPopulate.Length > 31)
            {
                exportInfo.WorksheetToPopulate = exportInfo.WorksheetToPopulate.Substring(0, 31);
            }

            if (!exportInfo.FirstDataColumn.HasValue || exportInfo.FirstDataColumn.Value < 0)
            {
                exportInfo.FirstDataColumn = 2;
            }

            int startIndex = exportInfo.FirstDataColumn.Value;

            List<List<Dictionary<string, object>>> splitData = new List<List<Dictionary<string, object>>>();

            // The limit counts sheet rows, so the rows above the data are subtracted: a limit of
            // 1000 with data starting at row 2 leaves 998 records per sheet. A result of zero or
            // less disables splitting.
            limitRowExcelPerSheet = limitRowExcelPerSheet - startIndex;

            if (limitRowExcelPerSheet <= 0 || data.Count < limitRowExcelPerSheet)
            {
                splitData.Add(data);
            }
            else
            {
                splitData = data.Select((v, i) => new { v, Index = i })
                     .GroupBy(e => e.Index / limitRowExcelPerSheet)
                     .Select(group => group.Select(e => e.v).ToList()).ToList();
            }

            if (exportInfo.ExcelTemplateToUseExist)
            {
                wb = new ExcelPackage(new FileInfo(exportInfo.ExcelTemplateToUse));
            }
            else
            {
                wb = new ExcelPackage();
                if (exportInfo.WorksheetToPopulate.Length > 31)
                {
                    exportInfo.WorksheetToPopulate = exportInfo.WorksheetToPopulate.Substring(0, 31);
                }
            }

            for (int sheetRange = 0; sheetRange < splitData.Count; sheetRange++)
            {
                var newSheetName = exportInfo.WorksheetToPopulate;
                if (splitData.Count > 1)
                {
                    var suffix = $"_{sheetRange + 1}";
                    newSheetName = exportInfo.WorksheetToPopulate.Substring(0, exportInfo.WorksheetToPopulate.Length - suffix.Length) + suffix;
                }

                // An existing sheet with the same name, compared case-insensitively, is reused, so
                // a template sheet is filled in place.
                var ws = wb.Workbook.Worksheets
                    .Where(s => s.Name.ToLower() == newSheetName.ToLower())
                    .FirstOrDefault();
                if (ws == null)
                {
                    // If adding fails, the sheet is looked up once more, and the method throws
                    // only when it still cannot be found.
                    try
                    {
                        ws = wb.Workbook.Worksheets.Add(newSheetName);
                    }
                    catch
                    {
                        ws = wb.Workbook.Worksheets
                            .Where(s => s.Name.ToLower() == newSheetName.ToLower())
                            .FirstOrDefault();
                        if (ws == null)
                        {
                            throw new Exception($"Unable to add new sheet {newSheetName} to current template");
                        }
                    }
                }
                if (!exportInfo.ExcelTemplateToUseExist)
                {
                    // FreezePanes(startIndex, 1) freezes every row above the first data row.
                    ws.View.FreezePanes(startIndex, 1);
                    for (int i = 0; i < dataHeader.Count; i++)
                    {
                        ws.Cells[1, i + 1].Value = dataHeader[i];
                        ws.Cells[1, i + 1].Style.Font.Bold = true;
                        ws.Cells[1, i + 1].Style.Font.Color.SetColor(Color.White);
                        ws.Cells[1, i + 1].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                        ws.Cells[1, i + 1].Style.Border.Left.Color.SetColor(Color.White);
                        ws.Cells[1, i + 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                        ws.Cells[1, i + 1].Style.Border.Right.Color.SetColor(Color.White);
                        ws.Cells[1, i + 1].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                        ws.Cells[1, i + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                        ws.Cells[1, i + 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        ws.Cells[1, i + 1].Style.Fill.BackgroundColor.SetColor(System.Drawing.ColorTranslator.FromHtml("#2dabc1"));
                    }
                }
                for (int i = 0; i < splitData[sheetRange].Count; i++)
                {
                    for (int j = 0; j < dataHeader.Count; j++)
                    {
                        // Checked before every cell; the OperationCanceledException propagates
                        // unchanged.
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!splitData[sheetRange][i].TryGetValue(dataHeader[j], out object value) || value == null)
                        {
                            value = string.Empty;
                        }
                        if (!string.IsNullOrEmpty(dateTimeFormat))
                        {
                            if (value.GetType() == typeof(DateTime))
                            {
                                // Record i of the sheet goes to row i + startIndex, so rows
                                // restart at startIndex on each split sheet.
                                ws.Cells[i + startIndex, j + 1].Style.Numberformat.Format = dateTimeFormat;
                            }
                        }

                        ws.Cells[i + startIndex, j + 1].Value = value;
                    }
                }
                // ws.Dimension covers the used range of the sheet, so columns are fitted to the
                // headers and data just written.
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
            }
            // A template name that does not exist as a file and ends in .xlsm gets a VBA project
            // created.
            if (!string.IsNullOrEmpty(exportInfo.ExcelTemplateToUse) && !exportInfo.ExcelTemplateToUseExist)
            {
                if (exportInfo.ExcelTemplateToUse.EndsWith(".xlsm"))
                {
                    wb.Workbook.CreateVBAProject();
                }
            }
            return wb;
        }

        /// <summary>
        /// Serializes the whole list as an indented JSON array of objects, one per dictionary, with
        /// dictionary keys as property names. dataCount is supplied by the caller and is used only
        /// to return [] when it is zero; otherwise data is serialized as given. Cancellation is
        /// checked once, before serialization starts, not during it.
        /// </summary>
        public static string ConvertListDataToJSON(List<Dictionary<string, object>> data, int dataCount, CancellationToken cancellation, string dateTimeFormat = null)
        {
            if (dataCount == 0)
            {
                return JsonConvert.SerializeObject(new string[0], Formatting.Indented);
            }

            StringBuilder sb = new StringBuilder();

            StringWriter sw = new StringWriter(sb);

            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                // dateTimeFormat sets the text form of DateTime values in the output.
                var seralizer = new JsonSerializer
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    DateFormatString = dateTimeFormat
                };

                cancellation.ThrowIfCancellationRequested();
                seralizer.Serialize(writer, data);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders the HTML table from ConvertListDataToHtml to a landscape PDF with sqlName as
        /// title and centered header, the current local time at the header's left, and page x of y
        /// at the footer's right, where [page] and [topage] are filled in by the converter. It
        /// therefore has the same needs as the HTML builder: a non-empty list and a current HTTP
        /// request.
        /// </summary>
        public static byte[] ConvertListDataToPdf(List<Dictionary<string, object>> data, string sqlName, CancellationToken cancellation, string dateTimeFormat = null)
        {
            string strHTMLPDF = ConvertListDataToHtml(data, sqlName, cancellation, dateTimeFormat);
            //Generate PDF from HTML Content
            var bytes = Pdf
               .From(strHTMLPDF)
               .WithGlobalSetting("orientation", "Landscape")
               .WithObjectSetting("web.defaultEncoding", "utf-8")
               .WithObjectSetting("header.center", sqlName)
               .WithObjectSetting("header.fontSize", "9")
               .WithObjectSetting("header.spacing", "1.5")
               .WithObjectSetting("footer.fontSize", "9")
               .WithObjectSetting("footer.right", "[page]/[topage]")
               .WithObjectSetting("header.left", DateTime.Now.ToString())
               .WithTitle(sqlName)
               .Content();

            return bytes;
        }

        /// <summary>
        /// Builds a complete HTML page with one bordered table: a header row from the keys of
        /// data[0] and one row per dictionary, with all text HTML-encoded. The page links the
        /// site's bundled stylesheet by absolute URL and calls window.print() when loaded, closing
        /// the window after printing. data must be non-empty and HttpContext.Current must be set,
        /// since the request URL is read first.
        /// </summary>
        public static string ConvertListDataToHtml(List<Dictionary<string, object>> data, string sqlName, CancellationToken cancellation, string dateTimeFormat = null)
        {
            StringBuilder strHTMLBuilder = new StringBuilder();
            var uri = HttpContext.Current.Request.Url;
            // The link is made absolute from the current request's scheme and host plus the
            // bundle's versioned URL.
            string stylesheets = $"{uri.Scheme}://{uri.Authority}{Styles.Url("~/Content/allStyles")}";

            List<string> strColumnNames = new List<string>();
            foreach (KeyValuePair<string, object> item in data[0])
            {
                strColumnNames.Add(item.Key);
            }

            strHTMLBuilder.Append("<html><head><title>" + HttpUtility.HtmlEncode(sqlName) + "</title><link rel='stylesheet' href='" + stylesheets + "' type='text/css' />");
            // Elements with class hide-from-page are hidden on screen and shown only when
            // printing.
            strHTMLBuilder.Append("<style type='text/css'>.hide-from-page { display:none; }@media print {.hide-from-page { display:block; } }</style>");
            strHTMLBuilder.Append("</head>");
            strHTMLBuilder.Append("<body onafterprint='closePage()'>");
            strHTMLBuilder.Append("<table class='table table-condensed table-bordered'>");

            // Build Header Columns
            strHTMLBuilder.Append("<tr>");
            for (int i = 0; i < strColumnNames.Count; i++)
            {
                strHTMLBuilder.Append("<th>" + HttpUtility.HtmlEncode(strColumnNames[i]) + "</th>");
            }
            strHTMLBuilder.Append("</tr>");

            // Builder content of record
            for (int i = 0; i < data.Count; i++)
            {
                var rowItem = data[i];
                strHTMLBuilder.Append("<tr>");
                for (int j = 0; j < strColumnNames.Count; j++)
                {
                    var key = strColumnNames[j];
                    // Cancellation is checked before each cell.
                    cancellation.ThrowIfCancellationRequested();
                    if (!rowItem.TryGetValue(key, out object value) || value == null)
                    {
                        value = string.Empty;
                    }
                    // DateTime values use dateTimeFormat when one is given; every other value, and
                    // every value when no format is given, goes through Convert.ToString.
                    if (!string.IsNullOrEmpty(dateTimeFormat))
                    {
                        if (value.GetType() == typeof(DateTime))
                        {
                            strHTMLBuilder.Append("<td>" + HttpUtility.HtmlEncode(((DateTime)value).ToString(dateTimeFormat)) + "</td>");
                        }
                        else
                        {
                            strHTMLBuilder.Append("<td>" + HttpUtility.HtmlEncode(Convert.ToString(value)) + "</td>");
                        }
                    }
                    else
                    {
                        strHTMLBuilder.Append("<td>" + HttpUtility.HtmlEncode(Convert.ToString(value)) + "</td>");
                    }
                }
                strHTMLBuilder.Append("</tr>");
            }
            strHTMLBuilder.Append("</table>");
            // The script prints as soon as it runs; closePage is called by the body's onafterprint
            // handler.
            strHTMLBuilder.Append("<script>window.print(); function closePage () { window.close(); }</script></body></html>");

            return strHTMLBuilder.ToString();
        }

        //Function to get Excel Column Name like (A ,AH ,QZ)
        public static string GetColumnAdress(int col)
        {
            // Column numbers are one-based and use bijective base 26 with no zero digit. Numbers 1
            // to 26 map to A to Z through their character codes; col must be at least 1, because 0
            // would give the character before A.
            if (col <= 26)
            {
                return Convert.ToChar(col + 64).ToString();
            }
            int div = col / 26;
            int mod = col % 26;

            // A zero remainder means the last letter is Z, so one is borrowed from the quotient:
            // 52 gives div 2, mod 0, then div 1, mod 26, which is A followed by Z, AZ. For 703,
            // div 27 and mod 1 give GetColumnAdress(27) = AA followed by A, so AAA.
            if (mod == 0)
            {
                mod = 26;
                div--;
            }
            return GetColumnAdress(div) + GetColumnAdress(mod);
        }

        //Function to get Excel Column No. From Column Name like (A=1 ,AH=34 ,QZ=468)
        public static int GetColumnNumber(string colAdress)
        {
            // Expects uppercase letters only: each character minus 64 gives A=1 to Z=26, and
            // lowercase or other characters give other values. Digits are then summed with weights
            // of 26 to the power of their distance from the right, so AAA = 1*676 + 1*26 + 1 =
            // 703, the inverse of GetColumnAdress.
            int[] digits = new int[colAdress.Length];
            for (int i = 0; i < colAdress.Length; ++i)
            {
                digits[i] = Convert.ToInt32(colAdress[i]) - 64;
            }
            int mul = 1; int res = 0;
            for (int pos = digits.Length - 1; pos >= 0; --pos)
            {
                res += digits[pos] * mul;
                mul *= 26;
            }
            return res;
        }
    }
}
